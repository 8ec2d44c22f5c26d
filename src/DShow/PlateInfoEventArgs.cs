/*
 * Event argument carrying one TPlateInfo value. The constructor stores it, and the public setter
 * lets handlers read or replace it.
 */
using System;

using System.Windows;
using System.Windows.Threading;
using System.Xml.Serialization;

using DirectShowLib;

using PrideTo.IPRecord.Main.Helpers;

using Thrift.Protocol;
using Thrift.Transport;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.DShow;

namespace PrideTo.IPRecord.Main.DShow
{
	public class PlateInfoEventArgs : EventArgs
	{
		public TPlateInfo PlateInfo { get; set; }

		public PlateInfoEventArgs(TPlateInfo plateInfo)
		{
			PlateInfo = plateInfo;
		}

	}


}

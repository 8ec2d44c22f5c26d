/*
 * Base type for entries in a GridTemplateBaseVM item list, holding a required back reference to
 * the owning template; the owner appends a bare instance as its last item.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.Models;
using System.Windows.Threading;


namespace PrideTo.IPRecord.Main.ViewModels
{
	public class GridTemplateItemBaseVM : ViewModelBaseNoDisposable
	{
		private GridTemplateBaseVM _owner;
		public GridTemplateItemBaseVM(GridTemplateBaseVM owner)
        {
			if (owner == null)
				throw new ArgumentNullException("owner");

			_owner = owner;
        }

		public GridTemplateBaseVM Owner
		{
			get { return _owner; }
		}

	}
}

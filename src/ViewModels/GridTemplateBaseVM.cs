/*
 * Wraps a GridTemplate model for binding and keeps a small thumbnail of its layout. The
 * constructor creates one GridTemplateItemVM per model item and then appends one bare
 * GridTemplateItemBaseVM. Every change to the item collection calls
 * SynchronizeGridTemplateMiniPicture, which counts the items with and without an attached device
 * and redraws a 60 by 50 canvas of cells. That canvas is exposed through MiniPictureVBrush. Panels
 * registered through AddGeneralCustomPanel are held weakly, and RefreshItemList re-arranges them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Helpers;
using PrideTo.IPRecord.Main.Models;
using System.Windows.Threading;


namespace PrideTo.IPRecord.Main.ViewModels
{
	public class GridTemplateBaseVM : ViewModelBaseNoDisposable
	{
		protected ObservableCollection<GridTemplateItemBaseVM> _itemList;

		protected GridTemplate _gridTemplate;

		private bool _isRemoved;

		protected Canvas _miniPictureContent = new Canvas();
		/// <summary>
		/// Weak references let registered panels be collected while this view model lives; entries
		/// whose target has died are skipped in RefreshItemList.
		/// </summary>
		protected volatile List<WeakReference> _generalCustomPanelList = new List<WeakReference>();

		protected VisualBrush _vbrush;

		public GridTemplateBaseVM(GridTemplate gridTemplate)
		{
			if (gridTemplate == null)
				throw new ArgumentNullException("gridTemplate");
			_gridTemplate = gridTemplate;

			ItemListBase = new ObservableCollection<GridTemplateItemBaseVM>();
			// The handler is attached before the items are added, so each Add below queues its own
			// thumbnail rebuild.
			ItemListBase.CollectionChanged += OnGridTemplateItemsChanged;
			gridTemplate.ItemList.ForEach((item) => ItemListBase.Add(new GridTemplateItemVM(item, this)));

			// This trailing item is not a GridTemplateItemVM, so ItemListRead, device lookups and
			// the thumbnail counts all leave it out.
			ItemListBase.Add(new GridTemplateItemBaseVM(this));
		}

		public bool IsServer
		{
			get { return _gridTemplate.IsServer; }
			set
			{
				if (value == _gridTemplate.IsServer)
					return;
				_gridTemplate.IsServer = value;
				OnPropertyChanged("IsServer");
			}
		}

		public bool IsRemoved
		{
			get { return _isRemoved; }
			set
			{
				if (value == _isRemoved)
					return;
				_isRemoved = value;
				OnPropertyChanged("IsRemoved");
			}
		}

		public ObservableCollection<GridTemplateItemBaseVM> ItemListBase
		{
			get
			{
				return _itemList;
			}
			protected set
			{
				if (value == _itemList)
					return;
				_itemList = value;
				OnPropertyChanged("ItemListBase");
				// ItemListRead is computed from _itemList, so its bindings must re-read whenever
				// the collection is replaced.
				OnPropertyChanged("ItemListRead"); // Read will give the same output
			}
		}

		public IEnumerable<GridTemplateItemVM> ItemListRead
		{
			get
			{
				return _itemList.OfType<GridTemplateItemVM>();
			}
		}

		public GridTemplate GridTemplate
		{
			get { return _gridTemplate; }
		}

		public Guid ID
		{
			get { return _gridTemplate.ID; }
			private set
			{
				if (value == _gridTemplate.ID)
					return;
				_gridTemplate.ID = value;
				OnPropertyChanged("ID");
			}
		}
		public string DisplayName
		{
			get { return _gridTemplate.DisplayName; }
			set
			{
				if (value == _gridTemplate.DisplayName)
					return;
				_gridTemplate.DisplayName = value;
				OnPropertyChanged("DisplayName");
			}
		}

		public VisualBrush MiniPictureVBrush
		{
			get { return _vbrush; }
			set
			{
				_vbrush = value;
				OnPropertyChanged("MiniPictureVBrush");
			}
		}

		public void AddGeneralCustomPanel(FrameworkElement panel)
		{
			// Duplicates are detected by comparing the live target reference, so the same panel is
			// registered at most once while it is alive.
			if (_generalCustomPanelList.Exists(f => f.Target == panel) == false)
				_generalCustomPanelList.Add(new WeakReference(panel));
		}

        public bool ExistDevice(DeviceBaseVM devicevm)
        {
            return this.FirstGridTemplateItemFromDevice(devicevm) == null ? false : true;
        }
		public GridTemplateItemVM FirstGridTemplateItemFromDevice(DeviceBaseVM devicevm)
		{
			// The match compares Device_ID with the string form of the device's ID; the result is
			// null when no item holds the device.
			lock (((ICollection)ItemListBase).SyncRoot)
				return ItemListRead.FirstOrDefault(item => item.Device_ID == devicevm.ID.ToString());
		}

		public void RefreshItemListBase()
		{
			OnPropertyChanged("ItemListBase");
		}

		public void RefreshItemList()
		{
			// With no registered panels, bindings are told to re-read ItemListBase instead;
			// otherwise only the live panels' arrangement is invalidated.
			if (_generalCustomPanelList.Count == 0)
			{
				OnPropertyChanged("ItemListBase");
				return;
			}
			foreach (var grd in _generalCustomPanelList)
				if (grd.IsAlive && grd.Target is FrameworkElement)
					(grd.Target as FrameworkElement).InvalidateArrange();
		}

		#region " MiniPictureContent handeling "

		// MiniPictureContent handeling

		protected void ClearMiniPictureContent()
		{
			// A new canvas is created rather than clearing the old one, and a new brush points at
			// it. The white background has a black border and fixes the 60 by 50 coordinate space
			// that the cell rectangles use.
			_miniPictureContent = new Canvas();
			_miniPictureContent.Height = 50;
			_miniPictureContent.Width = 60;
			_miniPictureContent.Margin = new Thickness(1);
			var rect = new System.Windows.Shapes.Rectangle();
			rect.Stroke = Brushes.Black;
			rect.Fill = Brushes.White;
			rect.HorizontalAlignment = HorizontalAlignment.Center;
			rect.VerticalAlignment = VerticalAlignment.Center;
			Canvas.SetTop(rect, 0);
			Canvas.SetLeft(rect, 0);
			rect.Height = 50;
			rect.Width = 60;
			_miniPictureContent.Children.Add(rect);
			MiniPictureVBrush = new VisualBrush();
			MiniPictureVBrush.Visual = _miniPictureContent;
			MiniPictureVBrush.Stretch = Stretch.Fill;
		}

		/// <summary>
		/// Each cell is inset by 1 on every side, so neighbouring cells keep a gap: Rect(0,0,20,25)
		/// becomes an 18 by 23 rectangle at (1,1). The brush is replaced after every cell, so
		/// MiniPictureVBrush raises a change once per cell.
		/// </summary>
		protected void AddMiniPictureContentRect(Rect rect, bool black)
		{
			var r = new System.Windows.Shapes.Rectangle();
			r.StrokeThickness = 0;
			r.Stroke = Brushes.Silver;
			if (black)
				r.Fill = Brushes.Black;
			else
				r.Fill = Brushes.Silver;
			r.HorizontalAlignment = HorizontalAlignment.Center;
			r.VerticalAlignment = VerticalAlignment.Center;
			Canvas.SetTop(r, rect.Y + 1);
			Canvas.SetLeft(r, rect.X + 1);
			r.Height = rect.Height - 2;
			r.Width = rect.Width - 2; //MiniPictureContent.Width is 60
			_miniPictureContent.Children.Add(r);

			MiniPictureVBrush = new VisualBrush();
			MiniPictureVBrush.Visual = _miniPictureContent;
			MiniPictureVBrush.Stretch = Stretch.Fill;
		}

		/// <summary>
		/// Cells are filled row by row, and only the first s cells are drawn. bc is decremented
		/// before each draw, so the first bc cells are black and the rest are silver. Example with
		/// bc=2, wc=3, nx=3, ny=2: cells are 20 by 25, cells 0 and 1 are black (bc becomes 1, then
		/// 0), cells 2 to 4 are silver, and cell 5 is left empty.
		/// </summary>
		protected void Set_X_Y_Template(int bc, int wc, int nx, int ny)
		{
			ClearMiniPictureContent();
			int s = bc + wc; // nr of squares
			if (s == 0)
				return;
			double wx = 60.0 / nx;
			double hy = 50.0 / ny;
			for (int i = 0; i < ny; i++)
				for (int j = 0; j < nx; j++)
					if (s > nx * i + j)
					{
						bc--;
						AddMiniPictureContentRect(new Rect(j * wx, i * hy, wx, hy), bc >= 0);
					}
		}

		protected void SetDefaultTemplate(int bc, int wc)
		{
			ClearMiniPictureContent();
			int s = bc + wc; // nr of used squares
			if (s == 0)
				return;
			int nx, ny;
			// The grid is the smallest square that holds s cells: s=7 gives ceil(2.65)=3, a 3 by 3
			// grid of 20 by about 16.7 cells with the last two left empty.
			nx = ny = (int)Math.Ceiling(Math.Sqrt(s));
			double wx = 60.0 / nx;
			double hy = 50.0 / ny;
			for (int i = 0; i < ny; i++)
				for (int j = 0; j < nx; j++)
					if (s > nx * i + j)
					{
						bc--;
						AddMiniPictureContentRect(new Rect(j * wx, i * hy, wx, hy), bc >= 0);
					}
		}

		public void SynchronizeGridTemplateMiniPicture()
		{
			// Runs queued at Background priority, so the counts reflect the list at run time, not
			// at the moment of the change.
			HelperFunc.RunInDispatcher(() =>
			{
				int bc = ItemListRead.Where(i => i.Device.Target != null).Count(); // black color num
				int wc = ItemListRead.Count() - bc;
				// Counts 5 to 6 use 3 columns by 2 rows, and counts 10 to 12 use 3 by 4. Every
				// other count, including 0 (background only), uses the square layout.
				switch (ItemListRead.Count())
				{
					case 5:
					case 6:
						Set_X_Y_Template(bc, wc, 3, 2);
						break;
					case 10:
					case 11:
					case 12:
						Set_X_Y_Template(bc, wc, 3, 4);
						break;
					default:
						SetDefaultTemplate(bc, wc);
						break;
				}
			}, DispatcherPriority.Background);
		}

		#endregion

		private void OnGridTemplateItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			SynchronizeGridTemplateMiniPicture();
		}
	}
}

/*
 * Holds one grid layout whose tiles each refer weakly to a device, and exposes the commands the
 * view binds for sizing, full-screen viewing and adding or removing tiles. Tiles with Size 1 are
 * the big ones. UpSize and DownSize keep the big tiles together at the front of ItemListBase.
 * GetMaxCountBigElement caps how many tiles may be big, based on how many tiles still have a live
 * device. Changes to the set of tiles are saved at once through the owning GridTemplateListMy,
 * while size and full-screen changes only call RefreshItemList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PrideTo.IPRecord.Main.Commands;
using PrideTo.IPRecord.Main.Models;

namespace PrideTo.IPRecord.Main.ViewModels
{
    public class GridTemplateVM : GridTemplateBaseVM
    {

        public Views.MainView MainViewObj { get; set; }

        /// <summary>
        /// Owner that every add, remove or clear calls to rewrite the config file; the constructor
        /// rejects null.
        /// </summary>
        private GridTemplateListMy _ownerList;

        #region class
        public GridTemplateVM(GridTemplate gridTemplate, GridTemplateListMy ownerList)
            : base(gridTemplate)
        {
            if (ownerList == null)
            {
                throw new ArgumentNullException("ownerList");
            }

            _ownerList = ownerList;

        }

        #endregion

        private DelegateCommand _clearAllCommand;

        public ICommand ClearAllCommand
        {

            get
            {
                // Every command in this class is created on first read, and the same instance is
                // returned afterwards.
                if (_clearAllCommand == null)
                {
                    _clearAllCommand =
                        new DelegateCommand(ClearAll);
                }
                return _clearAllCommand;
            }
        }

        private void ClearAll()
        {
            // Removes from the front until one entry remains, so the trailing entry kept in place
            // by the Count - 1 inserts survives. A list that is already that short is saved
            // unchanged.
            while(ItemListBase.Count >1)
            {
                ItemListBase.RemoveAt(0);
            }
            _ownerList.SerializeGridTemplateListToXML();

        }
        #region пользовательские команды
        private DelegateCommand<GridTemplateItemVM> _upSizeCommand;

        ///  
        ///Поднять большую кнопку сразу после последней большой кнопки
        /// 
        public ICommand UpSizeCommand
        {

            get
            {
                if (_upSizeCommand == null)
                {
                    _upSizeCommand =
                        new DelegateCommand<GridTemplateItemVM>(UpSize);
                }
                return _upSizeCommand;
            }
        }



        private void UpSize(GridTemplateItemVM item)
        {

            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            // Size is set before the index checks, so a tile that is already first becomes big
            // with no reordering and no cap check.
            item.Size = 1;

            var currentindex = ItemListBase.IndexOf(item);
            if (currentindex == 0)
            {
                RefreshItemList();
                return;
            }

            // Moving the tile to index 0 pushes every tile that was before it down by one,
            // including the former first big tile.
            ItemListBase.Move(currentindex, 0);

            // The count includes the item just enlarged; past the limit the tile it displaced goes back.
            if (GetCountBigElement() > GetMaxCountBigElement())
            {
                // Example with six live tiles, which gives a cap of 2: big A and B, then C and D.
                // Enlarging D gives D A B C, which has three big tiles, so A at index 1 goes back
                // to D's old index 3, giving D B C A.
                ItemListBase.Move(1, currentindex);
            }


            //не разрешает сделать 3*3
            for (int i = GetMaxCountBigElement(); i < ItemListRead.Count(); i++)
            {
                // Every tile from the cap position onward becomes small, whether or not it has a
                // device. In the example above, C and A (now at indices 2 and 3) end up small,
                // while D and B stay big.
                ItemListRead.ElementAt(i).Size = 0;
            }

        }

        private DelegateCommand<GridTemplateItemVM> _downSizeCommand;

        ///  
        ///уменьшить большую кнопку
        /// 
        public ICommand DownSizeCommand
        {
            get
            {
                if (_downSizeCommand == null)
                {
                    _downSizeCommand =
                        new DelegateCommand<GridTemplateItemVM>(DownSize);
                }
                return _downSizeCommand;
            }
        }


        private void DownSize(GridTemplateItemVM item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            // currindex is read before Size changes, so GetCountBigElement below still counts this
            // tile as big.
            int currindex = ItemListBase.IndexOf(item);
            if (currindex == 0)
            {

                // When this is the only big tile, it just shrinks in place.
                if (GetCountBigElement() == 1)
                {
                    item.Size = 0;
                    RefreshItemList();
                    return;

                }
                // Moves the first tile to the slot right after the other big tiles, e.g. with
                // three big tiles it goes to index 2.
                ItemListBase.Move(currindex, GetCountBigElement() - 1);

            }
            else
                if (GetCountBigElement() >= 2 && currindex == 1)
            {
                // 12 13 14   ---item 13
                ItemListBase.Move(currindex, GetCountBigElement() - 1);     // чтобы увеличенный был после этой, а не до 13

            }

            // A tile beyond the first two positions, or at index 1 when only one tile is big,
            // shrinks where it stands. In every case the tile ends up small and the view is
            // refreshed.
            item.Size = 0;
            RefreshItemList();

        }

        private DelegateCommand<GridTemplateItemVM> _fullSizeCommand;


        public ICommand FullSizeCommand
        {
            get
            {
                if (_fullSizeCommand == null)
                {
                    _fullSizeCommand =
                        new DelegateCommand<GridTemplateItemVM>(FullSize);
                }
                return _fullSizeCommand;
            }
        }

        private void FullSize(GridTemplateItemVM item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            // The tile performs the switch itself; this command only adds the refresh, as
            // ExitFullSize does below.
            item.FullSize();
            RefreshItemList();
        }

        private DelegateCommand<GridTemplateItemVM> _exitFullSizeCommand;


        public ICommand ExitFullSizeCommand
        {
            get
            {
                if (_exitFullSizeCommand == null)
                {
                    _exitFullSizeCommand =
                        new DelegateCommand<GridTemplateItemVM>(ExitFullSize);
                }
                return _exitFullSizeCommand;
            }
        }

        private void ExitFullSize(GridTemplateItemVM item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            item.ExitFullSize();
            RefreshItemList();
        }
        private DelegateCommand<GridTemplateItemVM> _nextfullSizeCommand;


        public ICommand NextFullSizeCommand
        {
            get
            {
                if (_nextfullSizeCommand == null)
                {
                    _nextfullSizeCommand =
                        new DelegateCommand<GridTemplateItemVM>(NextFullSize);
                }
                return _nextfullSizeCommand;
            }
        }

        private void NextFullSize(GridTemplateItemVM item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Tiles after the given one, in list order; if the tile is not in the list, this is
            // empty and the search wraps.
            var left = ItemListRead.SkipWhile(r => !r.Equals(item)).Skip(1);
            // Only tiles whose device is still alive are candidates.
            var nextitem = left.FirstOrDefault(i => i.Device.Target !=null)  ;

            if(nextitem == null)
            {
                // Wraps to the first live tile. For example, with tiles A, B (no device) and C,
                // nothing live follows C, so A is chosen.
                nextitem = ItemListRead.FirstOrDefault(i => i.Device.Target != null);
            }

            // With a single live tile, the search returns the tile itself and nothing changes.
            if (nextitem != null && nextitem != item)

            {
                // FullSize is called on the target first and then on the current tile, always in
                // that order.
                nextitem.FullSize();
                item.FullSize();
                RefreshItemList();
            }
        }

        private DelegateCommand<GridTemplateItemVM> _prevFullSizeCommand;


        public ICommand PrevFullSizeCommand
        {
            get
            {
                if (_prevFullSizeCommand == null)
                {
                    _prevFullSizeCommand =
                        new DelegateCommand<GridTemplateItemVM>(PrevFullSize);
                }
                return _prevFullSizeCommand;
            }
        }

        private void PrevFullSize(GridTemplateItemVM item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            // Tiles before the given one; the closest live tile is taken, wrapping to the last
            // live tile in the list, with the same single-tile rule as NextFullSize.
            var left = ItemListRead.TakeWhile(r => !r.Equals(item));
            var previtem = left.LastOrDefault(i => i.Device.Target != null);

            if (previtem == null)
            {
                previtem = ItemListRead.LastOrDefault(i => i.Device.Target != null);
            }

            if (previtem != null && previtem != item)
            {
                previtem.FullSize();
                item.FullSize();
                RefreshItemList();
            }

        }


        private DelegateCommand<GridTemplateItemVM> _сhangeKeepAspectRatioCommand;


        public ICommand ChangeKeepAspectRatioCommand
        {
            get
            {
                if (_сhangeKeepAspectRatioCommand == null)
                {
                    _сhangeKeepAspectRatioCommand =
                        new DelegateCommand<GridTemplateItemVM>(СhangeKeepAspectRatio);
                }
                return _сhangeKeepAspectRatioCommand;
            }
        }

        private void СhangeKeepAspectRatio(GridTemplateItemVM item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            // Only the flag flips; the list is neither refreshed nor saved here.
            item.KeepAspectRatio = !item.KeepAspectRatio;

        }
        #endregion
        #region команды собственные
        private DelegateCommand<DeviceVM> _addGridTemplateItemMyCommand;


        public ICommand AddGridTemplateItemMyCommand
        {
            get
            {
                if (_addGridTemplateItemMyCommand == null)
                {
                    _addGridTemplateItemMyCommand =
                        new DelegateCommand<DeviceVM>(AddGridTemplateItemMy);
                }
                return _addGridTemplateItemMyCommand;
            }
        }



        public void AddGridTemplateItemMy(DeviceVM devicevm)
        {
            if (devicevm == null)
            {
                throw new ArgumentNullException("devicevm");
            }


            // Devices of a server with surveillance turned off are ignored without error.
            if (devicevm.Server.IsSurveilanceEnable == false)
            {
                return;
            }
            // A new tile starts small. The device is held through a WeakReference, so the tile
            // does not keep it alive, and once the target is gone the tile drops out of the live
            // counts used for sizing and navigation.
            GridTemplateItemVM item = new GridTemplateItemVM(new GridTemplateItem() { Size = 0 }, this);
            item.Device = new WeakReference(devicevm);

            // There is no duplicate check, so adding the same device again gives a second tile.
            ItemListBase.Insert(ItemListBase.Count - 1, item);
            _ownerList.SerializeGridTemplateListToXML();
        }

        public void AddOrFullSizeGridTemplateItemMy(DeviceVM devicevm)
        {
            // If a tile already shows the device, it is brought to full size and every other tile
            // is taken out of full size. Otherwise all tiles leave full size and a new tile is
            // added.
            GridTemplateItemVM grid = FirstGridTemplateItemFromDevice(devicevm);
            if (grid == null)
            {
                foreach (GridTemplateItemVM item in ItemListRead)
                {
                    item.ExitFullSize();
                }
                AddGridTemplateItemMy(devicevm);
                return;
            }
            foreach (GridTemplateItemVM item in ItemListRead)
            {
                if (item != grid)
                {
                    item.ExitFullSize();
                }
            }
            // FullSize here also refreshes the list.
            FullSize(grid);


        }

        private DelegateCommand<ServerClientVM> _addServerDevicesCommand;


        public ICommand AddServerDevicesCommand
        {
            get
            {
                if (_addServerDevicesCommand == null)
                {
                    _addServerDevicesCommand =
                        new DelegateCommand<ServerClientVM>(AddServerDevices);
                }
                return _addServerDevicesCommand;
            }
        }

        public void AddServerDevices(ServerClientVM servervm)
        {
            if (servervm == null)
            {
                return;
            }
            if (servervm.IsSurveilanceEnable == false)
            {
                return;
            }
            // The server's device list stays locked while it is enumerated; the save runs only
            // after unlocking.
            servervm.DeviceList.Lock();
            try
            {
                // Only DeviceVM entries are taken, one new small tile each, with no check for
                // devices already in the layout.
                foreach (DeviceVM dev in servervm.DeviceList.OfType<DeviceVM>())
                {
                    GridTemplateItemVM item = new GridTemplateItemVM(new GridTemplateItem() { Size = 0 }, this);
                    item.Device = new WeakReference(dev);
                    ItemListBase.Insert(ItemListBase.Count - 1, item);
                }
            }
            finally
            {
                servervm.DeviceList.Unlock();
            }
            _ownerList.SerializeGridTemplateListToXML();
        }


        private DelegateCommand<GridTemplateItemVM> _delGridTemplateItemCommand;


        public ICommand DelGridTemplateItemCommand
        {
            get
            {
                if (_delGridTemplateItemCommand == null)
                {
                    _delGridTemplateItemCommand =
                        new DelegateCommand<GridTemplateItemVM>(DelGridTemplateItem);
                }
                return _delGridTemplateItemCommand;
            }
        }


        public void DelGridTemplateItem(GridTemplateItemVM delitem)
        {
            // Remove ignores a tile that is not in the list, but the file is still rewritten.
            ItemListBase.Remove(delitem);
            _ownerList.SerializeGridTemplateListToXML();
        }

        #endregion
        #region private methods

        private int GetCountBigElement()
        {
            // A tile counts as big only if it has Size 1 and a live device; big tiles whose device
            // is gone are not counted.
            return ItemListRead.Where(item => item.Size == 1 && item.Device.Target != null).Count();
        }

        private int GetMaxCountBigElement()
        {
            int result = 1;
            // Tiles without a live device do not count toward the cap.
            int selecteditems = ItemListRead.Where(item => item.Device.Target != null).Count();
            // Cap by number of live tiles: 0 to 4 gives 1, 5 to 9 gives 2, and 10 to 12 gives 3.
            // Any other count keeps the starting value of 1, so 13 live tiles allow only one big
            // tile.
            switch (selecteditems)
            {
                case 0:
                    result = 1;
                    break;
                case 1:
                case 2:
                case 3:
                case 4:
                    result = 1;
                    break;
                case 5:
                case 6:
                    result = 2;
                    break;
                case 7:
                case 8:
                case 9:
                    result = 2;
                    break;
                case 10:
                case 11:
                case 12:
                    result = 3;
                    break;
            }

            return result;
        }
        #endregion

    }
}

/*
 * Selects and reveals grid template settings in the video surveillance tree. Setting
 * SelectedGridTemplate passes the template's ID to the GeneralViewModel and adds a Loaded handler
 * that removes itself after one run. When the tree loads, a depth-first search expands nodes until
 * the grid templates node is found and selected, and it collapses branches that did not contain
 * it.
 */
using System.Windows;
using System.Windows.Controls;
using PrideTo.IPRecord.Main.ViewModels;

namespace PrideTo.IPRecord.Main.Controls.Config
{
    /// <summary>
    /// Interaction logic for VideoSurveillanceConfigControl.xaml
    /// </summary>
    public partial class VideoSurveillanceConfigControl : UserControl
    {
        public VideoSurveillanceConfigControl()
        {
            InitializeComponent();
        }
        
        #region SelectedGridTemplate

        private static readonly DependencyProperty SelectedGridTemplateProperty =
            DependencyProperty.Register("SelectedGridTemplate", typeof(GridTemplateVM), typeof(VideoSurveillanceConfigControl),
                new FrameworkPropertyMetadata(null, OnSelectedGridTemplateChanged));

        public GridTemplateVM SelectedGridTemplate
        {
            get => (GridTemplateVM)GetValue(SelectedGridTemplateProperty);
            set => SetValue(SelectedGridTemplateProperty, value);
        }

        private static void OnSelectedGridTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((VideoSurveillanceConfigControl)d).OnSelectedGridTemplateChanged(e);
        }
        /// <summary>
        /// Does nothing unless the DataContext is a GeneralViewModel. The tree selection waits for
        /// the tree's next Loaded event, because ContainerFromItem returns null for items whose
        /// containers have not been generated yet.
        /// </summary>
        protected virtual void OnSelectedGridTemplateChanged(DependencyPropertyChangedEventArgs e)
        {
            var generalViewModel = DataContext as GeneralViewModel;
            if (generalViewModel == null)
                return;

            trVideoSurveillanceConfig.Loaded += treeViewLoadedGridTemplate;

            generalViewModel.SetSelectedGridTemplateIndexFromID((e.NewValue as GridTemplateVM).ID);
        }

        protected void treeViewLoadedGridTemplate(object sender, RoutedEventArgs e)
        {
            var generalViewModel = DataContext as GeneralViewModel;
            if (generalViewModel == null)
                return;

            ShowSelectedThing(trVideoSurveillanceConfig, generalViewModel.MainVM.TreeViewItemGridTemplates);

            // Removing itself keeps the handler to one run per property change, so later reloads
            // of the tree do not select the node again.
            trVideoSurveillanceConfig.Loaded -= treeViewLoadedGridTemplate;
        }

        /// <summary>
        /// Looks for ThingToFind by reference among parentContainer's items and returns true once
        /// that node is selected and scrolled into view. Items whose containers are not yet
        /// generated are skipped in both passes.
        /// </summary>
        private static bool ShowSelectedThing(ItemsControl parentContainer, object ThingToFind)
        {
            foreach (var unknown in parentContainer.Items)
            {
                var TVI = (TreeViewItem)parentContainer.ItemContainerGenerator.ContainerFromItem(unknown);
                if (TVI != null && unknown == ThingToFind)
                {
                    TVI.IsSelected = true;
                    TVI.BringIntoView();
                    return true;
                }
            }

            // Expands each child that has items and calls UpdateLayout so its own containers exist
            // before the recursive search. A branch that does not hold the target is collapsed
            // again, so only the path to the found node stays open.
            foreach (var unknown in parentContainer.Items)
            {
                var TVI = (TreeViewItem)parentContainer.ItemContainerGenerator.ContainerFromItem(unknown);
                if (TVI != null && TVI.Items.Count > 0)
                {
                    TVI.IsExpanded = true;
                    TVI.UpdateLayout();
                    if (!ShowSelectedThing(TVI, ThingToFind))
                    {
                        TVI.IsExpanded = false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #endregion
    }
}

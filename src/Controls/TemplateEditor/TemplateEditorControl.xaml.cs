/*
 * This template editor exposes a SelectedTemplate dependency property. Whenever the property
 * changes, whether through a binding or in code, the new value is pushed into the selection of
 * cbGridTemplateList.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrideTo.IPRecord.Main.Controls.TemplateEditor {
    /// <summary>
    /// Interaction logic for TemplateEditorControl.xaml
    /// </summary>
    public partial class TemplateEditorControl : UserControl {
        /// <summary>
        /// The change callback in this metadata links the property to the combo box, and the
        /// default value is null.
        /// </summary>
        private static readonly DependencyProperty SelectedTemplateProperty =
            DependencyProperty.Register("SelectedTemplate", typeof(PrideTo.IPRecord.Main.ViewModels.GridTemplateVM), typeof(TemplateEditorControl),
                                        new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnSelectedTemplateChanged)));

        public TemplateEditorControl() {
            InitializeComponent();
        }

        public PrideTo.IPRecord.Main.ViewModels.GridTemplateVM SelectedTemplate
        {
            get {
                return (PrideTo.IPRecord.Main.ViewModels.GridTemplateVM)GetValue(SelectedTemplateProperty);
            }
            set {
                SetValue(SelectedTemplateProperty, value);
            }
        }

        /// <summary>
        /// Property metadata needs a static callback, so this casts d to the control whose value
        /// changed and forwards the event to its instance overload.
        /// </summary>
        private static void OnSelectedTemplateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

            ((TemplateEditorControl)d).OnSelectedTemplateChanged(e);
        }


        /// <summary>
        /// The new value is copied as it is, so setting SelectedTemplate to null clears the combo
        /// box selection.
        /// </summary>
        protected virtual void OnSelectedTemplateChanged(DependencyPropertyChangedEventArgs e)
        {
            this.cbGridTemplateList.SelectedItem = e.NewValue;
        }
    }
}

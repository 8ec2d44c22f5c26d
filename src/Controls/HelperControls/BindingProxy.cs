/*
 * Wraps one object in the Data dependency property of a Freezable, so the object can sit in
 * resources and take part in data binding like any other Freezable.
 */
using System.Windows;

namespace PrideTo.IPRecord.Main.Controls.HelperControls {
    /// <summary>
    /// Вспомогательный класс привязки для контекстной привязки данных
    /// </summary>
    public class BindingProxy : Freezable {
        #region Overrides of Freezable

        /// <summary>
        /// Freezable calls this to create new instances when it clones itself. It returns an empty
        /// proxy, and cloning then copies Data into it.
        /// </summary>
        protected override Freezable CreateInstanceCore() {
            return new BindingProxy();
        }
        #endregion

        #region Data - System.Windows.Object

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object),
                typeof(BindingProxy), new UIPropertyMetadata(null));
        public object Data {
            get {
                return GetValue(DataProperty);
            }
            set {
                SetValue(DataProperty, value);
            }
        }
        #endregion


    }
}

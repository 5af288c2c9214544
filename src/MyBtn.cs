using System.Windows.Controls.Primitives;
namespace TeamingGenie
{
    public delegate void MyClickHandler(object source);
    /// <summary>
    /// The window's button. A click raises OnMyClick and leaves the look alone; SetBtnStatus sets it.
    /// </summary>
    public class MyBtn : ToggleButton
    {
        public event MyClickHandler OnMyClick;
        /// <summary>
        /// true greys the button and stops its clicks.
        /// </summary>
        public bool DisableBtn {
            set { IsEnabled = !value; }
        }
        public void SetBtnStatus(bool b) {
            IsChecked = b;
        }
        protected override void OnToggle() {
        }
        protected override void OnClick() {
            base.OnClick();
            if (OnMyClick != null) {
                OnMyClick(this);
            }
        }
    }
}

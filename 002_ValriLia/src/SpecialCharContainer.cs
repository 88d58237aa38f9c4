/*
 * A text container for one special symbol: fixed width 16, text "L" and a FontFamily value set to
 * a file name.
 */
using System.Windows.Media;
using System.Runtime.Serialization;
namespace ValriLia
{
    [DataContract]
    public class SpecialCharContainer : TextContainer
    {
        public SpecialCharContainer() {
            width = 16;
            this.text = "L";
            this.FontFamily = "74a25420-ea7e-4c48-aa53-817437ff3e25.png";
        }
        #region public override void ChangeFont()
        /// <summary>
        /// Passes true to the view model's ChangeFont, unlike a plain text change.
        /// </summary>
        public override void ChangeFont()
        {
            MainPage.viewModel.ChangeFont(this, true);
        }
        #endregion

        /// <summary>
        /// Left empty, so the container keeps its fixed width instead of resizing to its text.
        /// </summary>
        public override void resetsize()
        { 
        }
    }
}

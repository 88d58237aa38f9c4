/*
 * Wraps one ColorKeyAlpha1Effect for the magic tool. IsAutoCatch reports true once the effect
 * differs from its default. A new image resets the effect.
 */
namespace Quarafen.ImageEditor
{
    using System.Windows.Media.Imaging;

    public class MagicProperty : PropertyBase
    {
        // Methods
        public MagicProperty()
        {
            this.scphEffect = new ColorKeyAlpha1Effect();
        }

        public override bool? IsAutoCatch(PropertyBase newproperty)
        {
            if (this.scphEffect.isdefault())
            {
                return false;
            }
            // Unlike most panels, this returns true rather than null for a pending change.
            return true;
        }

        public override void UpdateImage(BitmapSource image)
        {
            base.UpdateImage(image);
            // The base update runs first, and then the effect goes back to default, so IsAutoCatch
            // reports false for the fresh image.
            this.scphEffect.SetToDefault();
        }

        // Properties
        public ICustomEffect ScphEffect
        {
            get
            {
                return this.scphEffect;
            }
            set
            {
                this.scphEffect = value;
            }
        }

        // Fields
        private ICustomEffect scphEffect;
    }
}

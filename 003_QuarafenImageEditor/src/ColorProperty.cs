/*
 * Holds two colour effects for the editor, one created as a ScphEffect and one as a
 * ShiftHueEffect. The effects decide the commit behaviour: while both report default, IsAutoCatch
 * returns false and UnloadCatch does nothing. Once either effect is changed, IsAutoCatch returns
 * null and UnloadCatch runs the base unload step and then raises CatchCommandEvent. SetToDefault
 * resets the base state and both effects together.
 */
namespace Quarafen.ImageEditor
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using Quarafen.ImageEditor;

    public class ColorProperty : PropertyBase
    {
        // Methods
        public ColorProperty()
        {
            // Both effects exist from construction, so the isdefault checks below never run
            // against an unset field unless a setter later assigns null.
            this.scphEffect = new ScphEffect();
            this.hueEffect = new ShiftHueEffect();
        }

        public override void UnloadCatch()
        {
            // Either effect being non-default is enough to commit; with both at default the unload
            // is skipped and no event is raised.
            if (!this.scphEffect.isdefault() || !this.hueEffect.isdefault())
            {
                base.UnloadCatch();
                // Raised after the base unload so that listeners see the state the base step
                // leaves behind.
                this.CatchCommandEvent(this, null);
            }
        }

        public override event EventHandler CatchCommandEvent;

        public override bool? IsAutoCatch(PropertyBase newproperty)
        {
            // Uses the same test as UnloadCatch: false only when both effects are untouched, null
            // otherwise.
            if (this.scphEffect.isdefault() && this.hueEffect.isdefault())
            {
                return false;
            }
            return null;
        }

        public override void UpdateImage(BitmapSource image)
        {
            base.UpdateImage(image);
        }

        // Properties
        public ICustomEffect HueEffect
        {
            get
            {
                return this.hueEffect;
            }
            set
            {
                this.hueEffect = value;
            }
        }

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

        public override void SetToDefault()
        {
            base.SetToDefault();
            // The effect objects are reset in place rather than replaced, so anything bound to
            // HueEffect or ScphEffect keeps the same instances.
            this.scphEffect.SetToDefault();
            this.hueEffect.SetToDefault();
        }

        // Fields
        private ICustomEffect hueEffect;
        private ICustomEffect scphEffect;
    }
}

/*
 * Commits the styled view by rendering paper into a WriteableBitmap for the PropertyBase's
 * UpdateImage. The effect comes from eff's DataContext, an EffectProperty whose CommandEvent also
 * triggers the commit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using ImageTools;
using Quarafen.ImageEditor;

namespace Quarafen.ImageEditor
{
    public partial class StyleControl : UserControl, ICatchUserControl
    {
        public StyleControl()
        {
            // Required to initialize variables
            InitializeComponent();
            Loaded += new RoutedEventHandler(StyleControl_Loaded);
        }

        void StyleControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public void Catch()
        {
            (this.DataContext as PropertyBase).UpdateImage(new WriteableBitmap(paper, null));
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // On unload the view is committed only when the PropertyBase asks for it and an effect
            // is set, so leaving with no effect changes nothing.
            if ((DataContext as PropertyBase).IsCatchBeforeUnload && eff.Effect != null)
            {
                Catch();
            }
        }

        private void eff_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (eff.DataContext != null)
            {
                // The handler moves from the old EffectProperty to the new one, so only the
                // current one can trigger Catch; a null DataContext clears the effect.
                if (e.OldValue != null)
                    (e.OldValue as EffectProperty).CommandEvent -= new EventHandler(StyleControl_CommandEvent);
                if (e.NewValue != null)
                    (e.NewValue as EffectProperty).CommandEvent += new EventHandler(StyleControl_CommandEvent);

                eff.Effect = (eff.DataContext as EffectProperty).Effect as System.Windows.Media.Effects.Effect;
            }
            else
            {
                eff.Effect = null;
            }
        }

        void StyleControl_CommandEvent(object sender, EventArgs e)
        {
            Catch();
        }
    }
}

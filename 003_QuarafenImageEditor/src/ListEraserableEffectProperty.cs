/*
 * Holds a list of effect properties and one selected effect, forwarding SetToDefault and
 * IsAutoCatch to the selected one. Changing SelectedEffect first adjusts NormalBrush's shared
 * editing image for the kind of the new effect. It then raises CatchCommandEvent if the old effect
 * has painted brushes, switches the selection, and selects the first brush when the new effect is
 * eraser-based. The constructor and loaded both pick Effects[0], so the list must not be empty.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows;

namespace Quarafen.ImageEditor
{
    // 效果列表的工具属性，包含了效果列表
    public class ListEraserableEffectProperty : PropertyBase
    {
        /// <summary>
        /// 选中的效果
        /// </summary>
        private PropertyBase selectedEffect;
        public List<PropertyBase> Effects { get; set; }
        private string imgpath;
        public string ImgPath
        {
            get { return imgpath; }
            set { imgpath = value; RaisePropertyChanged("ImgPath"); }
        }
        private ListEraserableEffectProperty()
        {
        }

        public ListEraserableEffectProperty(List<PropertyBase> effects)
        {
            Effects = effects;
            // Sets the field directly, so none of the setter's image or catch steps run here.
            selectedEffect = Effects[0];
        }
        // 选择默认
        public void loaded()
        {
            selectedEffect = Effects[0];
        }

        public PropertyBase SelectedEffect
        {
            get { return selectedEffect; }
            set
            {
                // changetool and UnloadCatch both run while selectedEffect still holds the old
                // effect, so its painted brushes are checked before the switch; changetool also
                // calls UnloadCatch, so the check runs twice.
                changetool(selectedEffect, value);
                UnloadCatch();
                selectedEffect = value;
                // Selecting tools[0] throws if the new eraser-based effect has no brushes.
                if (selectedEffect is EraserPropertyBase)
                {
                    (selectedEffect as EraserPropertyBase).SelectedTool = (selectedEffect as EraserPropertyBase).tools[0];
                }
                RaisePropertyChanged("SelectedEffect");
            }
        }

        private void changetool(PropertyBase oldproperty, PropertyBase newproperty)
        {
            UnloadCatch();
            // For an erasable effect, the brushes' shared bitmap is cleared when it is a different
            // WriteableBitmap from the editing image, and set to null when it is the editing image
            // itself or not writeable.
            if (newproperty is EraserableEffectProperty)
            {
                if (NormalBrush.editingImage != null)
                {
                    if (NormalBrush.editingImage is WriteableBitmap)
                    {
                        if (editingImage != NormalBrush.editingImage)
                        {
                            (NormalBrush.editingImage as WriteableBitmap).Clear();
                        }
                        else
                        {
                            NormalBrush.editingImage = null;
                        }
                    }
                    else
                    {
                        NormalBrush.editingImage = null;
                    }
                }
            }
            else if (newproperty is EraserPropertyBase)
            {
                // Other eraser-based effects get the current editing image as the brushes' shared
                // image.
                NormalBrush.editingImage = editingImage;
            }
        }

        public override event System.EventHandler CatchCommandEvent;
        public override void UnloadCatch()
        {
            // Only eraser-based effects can hold pending paint; any other selection returns at
            // once.
            var ep = selectedEffect as EraserPropertyBase;
            if (ep == null)
            {
                return;
            }
            bool b = false;
            // Reading ep.Tools also resets that effect's SelectedTool to its first brush.
            foreach (var item in ep.Tools)
            {
                b=b||item.IsPainted.HasValue;
            }
            if (b)
            {
                EditorViewModel.isbusy = true;
                // The event is raised without a null check, so a handler must be attached before a
                // painted effect is switched away from.
                CatchCommandEvent(this, null);
            }
        }

        public override void SetToDefault()
        {
            selectedEffect.SetToDefault();
        }

        public override bool? IsAutoCatch(PropertyBase newproperty)
        {
            return selectedEffect.IsAutoCatch(newproperty);
        }
    }
}

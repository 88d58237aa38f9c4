/*
 * Pairs an undoable, serializable reflection settings object with a ShaderEffect that draws the
 * reflection. ReflectionEffectData records each changed setting with AddUndo and raises
 * PropertyChanged. ReflectionEffect sends depth and opacity to shader registers c0 and c1. Its
 * Direction picks which of four shader files is loaded, and SourceHeight sets how much padding
 * goes on that side. Each of the two change handlers reads the other's property, so the padding
 * ends on the side Direction names whichever one is set first.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media.Effects;

namespace ValriLia
{
    /// <summary>
    /// Every property below is a data member, so the whole set of reflection settings serializes.
    /// Each setter records an undo entry only when the value really changes.
    /// </summary>
    [DataContract]
    public class ReflectionEffectData : UndoableViewModelBase<ReflectionEffectData>
    {
        /// <summary>
        /// The depth defaults to 1. It is stored unchecked, so no range is enforced.
        /// </summary>
        private double reflectionDepth = 1;

        [DataMember]
        public double ReflectionDepth
        {
            get
            {
                return reflectionDepth;
            }
            set
            {
                if (reflectionDepth != value)
                {
                    AddUndo(this, "ReflectionDepth", reflectionDepth, value);
                    reflectionDepth = value;
                    RaisePropertyChanged("ReflectionDepth");
                }
            }
        }

        private double relativeHeight = 1;

        [DataMember]
        public double RelativeHeight
        {
            get
            {
                return relativeHeight;
            }
            set
            {
                if (relativeHeight != value)
                {
                    AddUndo(this, "RelativeHeight", relativeHeight, value);
                    relativeHeight = value;
                    RaisePropertyChanged("RelativeHeight");
                }
            }
        }

        private double opacity = 1;

        [DataMember]
        public double Opacity
        {
            get
            {
                return opacity;
            }
            set
            {
                if (opacity != value)
                {
                    AddUndo(this, "Opacity", opacity, value);
                    opacity = value;
                    RaisePropertyChanged("Opacity");
                }
            }
        }

        private bool isAngle;

        [DataMember]
        public bool IsAngle
        {
            get
            {
                return isAngle;
            }
            set
            {
                if (isAngle != value)
                {
                    AddUndo(this, "IsAngle", isAngle, value);
                    isAngle = value;
                    RaisePropertyChanged("IsAngle");
                }
            }
        }

        /// <summary>
        /// Defaults to 0, which ReflectionEffect maps to the bottom shader. Unlike the drop
        /// shadow's direction, no wrapping is applied here.
        /// </summary>
        private double direction;

        [DataMember]
        public double Direction
        {
            get
            {
                return direction;
            }
            set
            {
                if (direction != value)
                {
                    AddUndo(this, "Direction", direction, value);
                    direction = value;
                    RaisePropertyChanged("Direction");
                }
            }
        }
    }
    /// <summary>
    /// The padding on the reflected side widens the area the effect renders into, so the reflection
    /// can appear outside the element's own bounds.
    /// </summary>
    public class ReflectionEffect : ShaderEffect
    {
        /// <summary>
        /// The depth defaults to 1.0 and is copied into register c0.
        /// </summary>
        public static readonly DependencyProperty ReflectionDepthProperty =
                DependencyProperty.Register("ReflectionDepth", typeof(double), typeof(ReflectionEffect),
                                                         new PropertyMetadata(1.0, PixelShaderConstantCallback(0)));



        /// <summary>
        /// The opacity defaults to 1.0 and goes to register c1. It is separate from the element's
        /// own Opacity.
        /// </summary>
        public static readonly DependencyProperty OpacityProperty =
        DependencyProperty.Register("Opacity", typeof(double), typeof(ReflectionEffect),
                                         new PropertyMetadata(1.0, PixelShaderConstantCallback(1)));

        /// <summary>
        /// Direction has no shader register. Its callback swaps the shader file and moves the
        /// padding instead. The values 1, 2 and 3 mean top, right and left, and anything else means
        /// bottom.
        /// </summary>
        public static readonly DependencyProperty DirectionProperty =
            DependencyProperty.Register("Direction", typeof(double), typeof(ReflectionEffect),
                    new PropertyMetadata(0.0, OnDirectionChanged));

        public double ReflectionDepth
        {
            get { return (double)GetValue(ReflectionDepthProperty); }
            set { SetValue(ReflectionDepthProperty, value); }
        }

        public double Opacity
        {
            get { return (double)GetValue(OpacityProperty); }
            set { SetValue(OpacityProperty, value); }
        }



        public double Direction
        {
            get { return (double)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        /// <summary>
        /// The handler reuses the existing PixelShader object and only changes its UriSource. For
        /// example, with Direction set to 2 and SourceHeight 120, the right shader loads and
        /// PaddingRight becomes 120.
        /// </summary>
        private static void OnDirectionChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ReflectionEffect shaderEffect = (ReflectionEffect)obj;

            PixelShader pixelShader = shaderEffect.PixelShader;

            // If SourceHeight is still its default of 0, the chosen side gets no padding until
            // SourceHeight is set.
            double sourceHeight = shaderEffect.SourceHeight;

            double newValue = (double)e.NewValue;

            // All four paddings are cleared first, so only one side stays padded after a direction
            // change.
            shaderEffect.PaddingTop = 0;
            shaderEffect.PaddingRight = 0;
            shaderEffect.PaddingBottom = 0;
            shaderEffect.PaddingLeft = 0;

            // The comparisons are exact, so a value such as 1.5 falls through to the bottom
            // branch.
            if (newValue == 1)//Top
            {
                pixelShader.UriSource = new System.Uri(@"/ValriLia;component/Model/EffectModel/ReflectionTop.ps", UriKind.Relative);
                shaderEffect.PaddingTop = sourceHeight;
                
            }
            else if (newValue == 2)//Right
            {
                pixelShader.UriSource = new System.Uri(@"/ValriLia;component/Model/EffectModel/ReflectionRight.ps", UriKind.Relative);
                shaderEffect.PaddingRight = sourceHeight;
                
            }
            else if (newValue == 3)//Left
            {
                pixelShader.UriSource = new System.Uri(@"/ValriLia;component/Model/EffectModel/ReflectionLeft.ps", UriKind.Relative);
                shaderEffect.PaddingLeft = sourceHeight;
               
            }
            else//Bottom
            {
                // This branch covers 0, the default, and every value other than 1, 2 or 3.
                pixelShader.UriSource = new System.Uri(@"/ValriLia;component/Model/EffectModel/Reflection.ps", UriKind.Relative);
                shaderEffect.PaddingBottom = sourceHeight;
                
            }
        }

        /// <summary>
        /// Despite the name, this value is used as the padding on whichever side is active,
        /// including left and right.
        /// </summary>
        public static readonly DependencyProperty SourceHeightProperty =
                DependencyProperty.Register("SourceHeight", typeof(double), typeof(ReflectionEffect),
                    new PropertyMetadata(0.0, OnSourceHeightChanged));

        public double SourceHeight
        {
            get { return (double)GetValue(SourceHeightProperty); }
            set { SetValue(SourceHeightProperty, value); }
        }

        /// <summary>
        /// Only the active side is updated and the other sides are not cleared. OnDirectionChanged
        /// zeroed them when the direction last changed, and they start at 0 anyway.
        /// </summary>
        private static void OnSourceHeightChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            ReflectionEffect shaderEffect = (ReflectionEffect)obj;

            double newValue = (double)e.NewValue;

            double direction = shaderEffect.Direction;

            if (direction == 1)//Top
            {
                shaderEffect.PaddingTop = newValue;
            }
            else if (direction == 2)//Right
            {
                shaderEffect.PaddingRight = newValue;
            }
            else if (direction == 3)//Left
            {
                shaderEffect.PaddingLeft = newValue;
            }
            else//Bottom
            {
                shaderEffect.PaddingBottom = newValue;
            }
        }

        public ReflectionEffect()
        {

            // In a new instance Direction still holds its default of 0, so the bottom
            // Reflection.ps branch is the one taken. Later changes go through OnDirectionChanged.
            if (Direction == 1)//Top
            {
                PixelShader = new PixelShader()
                {
                    UriSource = new System.Uri(@"/ValriLia;component/Model/EffectModel/ReflectionTop.ps", UriKind.Relative)
                };
            }
            else if (Direction == 2)
            {
                PixelShader = new PixelShader()
                {
                    UriSource = new System.Uri(@"/ValriLia;component/Model/EffectModel/ReflectionRight.ps", UriKind.Relative)
                };
            }
            else if (Direction == 3)//Left
            {
                PixelShader = new PixelShader()
                {
                    UriSource = new System.Uri(@"/ValriLia;component/Model/EffectModel/ReflectionLeft.ps", UriKind.Relative)
                };
            }
            else
            {
                PixelShader = new PixelShader()//Bottom
                {
                    UriSource = new System.Uri(@"/ValriLia;component/Model/EffectModel/Reflection.ps", UriKind.Relative)
                };
            }

            // Only the two register-backed values need pushing. Direction and SourceHeight are
            // applied through their handlers instead.
            UpdateShaderValue(ReflectionDepthProperty);

            UpdateShaderValue(OpacityProperty);
        }


    }
}

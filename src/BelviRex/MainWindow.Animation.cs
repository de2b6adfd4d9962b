using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace BelviRex
{
    public partial class MainWindow : Window
    {
        // ajoute une image cle (valeur, instant en ms) a une animation
        internal static void AddKeyFrame(DoubleAnimationUsingKeyFrames anim, double value, double ms)
        {
            // Time is measured from the animation start. Without an easing function, interpolation
            // is linear.
            anim.KeyFrames.Add(new EasingDoubleKeyFrame(value, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(ms))));
        }
    }
}

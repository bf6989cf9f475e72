/*
 * Extension that animates a ProgressBar's Value toward a target instead of setting it directly.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace EvreRix.View
{
    public static class ProgressbarHelper
    {
        public static void SetPercent(this ProgressBar progressBar, double percentage)
        {
            DoubleAnimation animation;

            // Reaching Maximum exactly animates in half a second; any other target takes ten
            // seconds, for example 40 on a bar whose Maximum is 100.
            if(percentage == progressBar.Maximum)
            {
                animation = new DoubleAnimation(percentage, TimeSpan.FromSeconds(0.5));
            }
            else
            {
                animation = new DoubleAnimation(percentage, TimeSpan.FromSeconds(10));
            }

            progressBar.BeginAnimation(ProgressBar.ValueProperty, animation);
        }
    }
}

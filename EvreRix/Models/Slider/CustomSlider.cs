/*
 * Holds the installer's slide list, tracks which slide is selected and drives a DispatcherTimer
 * whose Tick handlers are supplied from outside. Assigning CurrentSlide marks the matching slide
 * as Selected and refreshes the slider selector on MainWindow.InstallPage, so that page must exist
 * before any assignment. The timer runs from construction with a 20-second interval;
 * SetChangeInterval changes it and StartTimer or StopTimer toggle it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace EvreRix.Models.Slider
{
    public class CustomSlider
    {
        private int _currentSlide = 0;
        public List<Slide> Slides { get; } = new List<Slide>();
        private readonly DispatcherTimer timerImageChange = new DispatcherTimer();

        public readonly DoubleAnimation SliderAnimation =
            new DoubleAnimation(0.0, 0.8, new Duration(TimeSpan.FromSeconds(1)));

        public int CurrentSlide
        {
            get => _currentSlide;
            set
            {
                _currentSlide = value;
                SetCurrentSlide(value);
            }
        }

        public int SlidesCount => Slides.Count;

        public CustomSlider()
        {
            // Setting IsEnabled to true starts the timer immediately, so handlers added later fire
            // on the next tick.
            timerImageChange.IsEnabled = true;
            SetChangeInterval(20);
        }

        public Slide? GetCurrentSlide()
        {
            Slide? result = null;
            // Falls back to the first slide, or null when the list is empty; an index equal to
            // Count or a negative index throws inside the try and leaves that fallback.
            if (Slides.Count > 0) result = Slides[0];
            try
            {
                if (CurrentSlide <= Slides.Count)
                    result = Slides[CurrentSlide];
            }
            catch (Exception)
            {
                // ignored
            }

            return result;
        }

        /// <summary>
        /// Set current slide by id
        /// </summary>
        /// <param name="slideIndex"></param>
        private void SetCurrentSlide(int slideIndex)
        {
            try
            {
                if (slideIndex >= 0)
                {
                    foreach (var s in Slides)
                    {
                        s.Selected = false;
                    }

                    Slides[slideIndex].Selected = true;
                    MainWindow.InstallPage.sliderSelector.Items.Refresh();
                }
            }
            catch (Exception e)
            {
                App.ExceptErrorDebug(e);
            }
        }

        public void SetChangeInterval(int seconds)
        {
            try
            {
                timerImageChange.Interval = new TimeSpan(0, 0, seconds);
            }
            catch (Exception e)
            {
                App.ExceptErrorDebug(e);
                // Negative seconds make the Interval setter throw; for example
                // SetChangeInterval(-5) ends with a 20-second interval.
                timerImageChange.Interval = new TimeSpan(0, 0, 20); // Set default value
            }
        }

        public void SetTimerEventHander(EventHandler handler)
        {
            timerImageChange.Tick += handler;
        }

        public void StartTimer()
        {
            timerImageChange.Start();
        }

        public void StopTimer()
        {
            timerImageChange.Stop();
        }
    }
}

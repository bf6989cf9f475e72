/*
 * Data for one slider entry: image location and format, header, description, an optional link and
 * a selection flag set by CustomSlider.
 */
using System;

namespace EvreRix.Models.Slider
{
    public class Slide
    {
        public enum ImageFormat
        {
            png,
            svg
        }

        public Slide() { }

        public Slide(Uri imageUri, string header, string description, string link = "", ImageFormat format = ImageFormat.png)
        {
            ImageUri = imageUri;
            Header = header;
            Description = description;
            // An empty link leaves Link null, so callers can test it for null instead of for an
            // empty string.
            if (link.Length > 0)
                Link = link;
            SlideFormat = format;
        }

        public ImageFormat SlideFormat { get; set; } = ImageFormat.png;
        public string Header { get; set; }
        public Uri ImageUri { get; set; }
        public string Description { get; set; }
        public string? Link { get; set; } // Optional
        public bool Selected { get; set; }
    }
}

// Stand-in for SharpVectors' SvgViewbox, which no package registry serves. SVG rendering is not
// rebuilt: this is a plain Viewbox that holds the Source it is given and draws nothing.
using System;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://sharpvectors.codeplex.com/svgc/", "SharpVectors.Converters")]

namespace SharpVectors.Converters
{
    public class SvgViewbox : Viewbox
    {
        public Uri Source { get; set; }
    }
}

/*
 * Content control that carries a file name as a plain CLR property, which therefore cannot be the
 * target of a binding.
 */
using System.Windows;
using System.Windows.Controls;

namespace GARLEZO.Client.Views.UCs
{
    public class ImagePlus : ContentControl
    {
        public string Filename { get; set; }
    }
}

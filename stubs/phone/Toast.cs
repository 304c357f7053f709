// Stand-in of the Coding4Fun toolkit's ToastPrompt: the host prints the toast.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PhoneStub;

namespace Coding4Fun.Phone.Controls
{
    public class ToastPrompt
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public ImageSource ImageSource { get; set; }
        public Orientation TextOrientation { get; set; }
        public TextWrapping TextWrapping { get; set; }
        public double FontSize { get; set; }

        /// <summary>
        /// Nothing appears on screen, unlike the toolkit's popup: only the title and message are
        /// printed.
        /// </summary>
        public void Show()
        {
            Handset.Print("[Toast] " + Title + ": " + Message);
        }
    }
}

namespace Coding4Fun { }

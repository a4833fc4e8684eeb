/*
 * Carries the XPathNavigator of UI elements for a RegisterContextUI handler; the private setter
 * fixes the value at construction.
 */
using System;
using System.Xml.XPath;

namespace TalnoMex.iHunter
{
    /// <summary>
    /// The arguments of RegisterContextUI event.
    /// </summary>
    public class RegisterContextUIEventArgs : EventArgs
    {
        public XPathNavigator UIElements { get; private set; }

        public RegisterContextUIEventArgs(XPathNavigator uiElements)
        {
            this.UIElements = uiElements;
        }
    }
}

/*
 * Designer component that holds a collection of name-value strings, which the Windows Forms
 * designer can edit in the property grid and store per culture when the form is localized.
 */
using System.ComponentModel;
using System.Collections.Specialized;

namespace TalnoMex.iHunter
{
	public class LocalizeHelper : Component
	{
		private System.ComponentModel.IContainer components;
		private NameValueCollection values;

        /// <summary>
        /// Content serialization writes the items into the collection created by the constructor,
        /// so the property needs no setter.
        /// </summary>
        [
        Browsable(true),
        Localizable(true),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public NameValueCollection TranlationValues
		{
			get { return values; }
		}

		public LocalizeHelper()
		{
			values = new NameValueCollection();
			InitializeComponent();
		}

		public LocalizeHelper(System.ComponentModel.IContainer container)
		{
			values = new NameValueCollection();
			// Registering with the container ties this component's disposal to its owner.
			container.Add(this);
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
	}
}

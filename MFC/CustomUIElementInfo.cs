/*
 * A plain data record for one custom ribbon element: its native element pointer, command id, name,
 * state flags, value and an XPath navigator over its XML.
 */
using AfxCw;
using TalnoMex.iHunter;
using Microsoft.VisualC;
using Microsoft.VisualC.StlClrWrapper;
using Runtime;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Xml.XPath;
internal class CustomUIElementInfo
{
	// Fields
	public bool @checked;
	public unsafe CMFCRibbonBaseElement* element;
	public bool enabled;
	public uint id;
	public bool isPredefined;
	public string name;
	public object value;
	public CustomUIElementInfo()
	{
	}
	public XPathNavigator xml;
}

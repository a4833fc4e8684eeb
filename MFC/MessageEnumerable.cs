/*
 * Exposes a native message list control as an IEnumerable over its selected items. Each
 * GetEnumerator call builds a fresh enumerator over the same control pointer, so separate foreach
 * loops do not share a position.
 */
using AfxCw;
using TalnoMex.iHunter.UI;
using System.Collections;
using AfxCwMessage;
using TalnoMex.iHunter;
using Microsoft.VisualC;
using Microsoft.VisualC.StlClrWrapper;
using Runtime;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.VisualC.ExpHelper;
using BCLDebug = System.Diagnostics.Debug;
using CrtDebug = Microsoft.VisualC.Debug;
internal class MessageEnumerable : IEnumerable
{
	// Methods
	public unsafe MessageEnumerable(CMessageListCtrl* owner)
	{
		this.owner = owner;
	}
	public virtual unsafe IEnumerator GetEnumerator()
	{
		return new MessageEnumerator(owner);
	}
	// Fields
	private unsafe CMessageListCtrl* owner;
}

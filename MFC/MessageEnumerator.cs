/*
 * Walks the selected items of a native list view by sending LVM_GETNEXTITEM with LVNI_SELECTED to
 * its window. The position is kept as the item index plus one, so zero means no more selected
 * items.
 */
using AfxCw;
using TalnoMex.iHunter.UI;
using Microsoft.VisualC;
using Microsoft.VisualC.StlClrWrapper;
using Runtime;
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AfxCwMessage;
using TalnoMex.iHunter;
using Microsoft.VisualC.ExpHelper;
using BCLDebug = System.Diagnostics.Debug;
using CrtDebug = Microsoft.VisualC.Debug;
using IntPtr = System.IntPtr;
internal partial class MessageEnumerator : IEnumerator, IDisposable
{
	private const uint LVM_GETNEXTITEM = 0x100C;
	private const int LVNI_SELECTED = 0x0002;

	// Methods
	public unsafe MessageEnumerator(CMessageListCtrl* owner)
	{
		// The window handle is read from byte offset 32 of the native control.
		HWND__* hwnd = *(HWND__**)((byte*)owner + 32);
		pos = (__POSITION*)(NativeMethods.SendMessageW(hwnd, LVM_GETNEXTITEM, uint.MaxValue, LVNI_SELECTED) + 1);
		this.owner = owner;
		nItem = -1;
	}
	[return: MarshalAs(UnmanagedType.U1)]
	public virtual unsafe bool MoveNext()
	{
		// Example with items 2 and 5 selected: pos starts at 3. The first call yields nItem 2 and
		// pos 6. The second yields 5 and pos 0, because the message returned -1. The third sees
		// null and returns false.
		uint current = (uint)((int)pos - 1);
		HWND__* hwnd = *(HWND__**)((byte*)owner + 32);
		__POSITION* next = (__POSITION*)(NativeMethods.SendMessageW(hwnd, LVM_GETNEXTITEM, current, LVNI_SELECTED) + 1);
		nItem = (int)current;
		if (pos == null)
		{
			nItem = -1;
			return false;
		}
		pos = next;
		return true;
	}
	public virtual unsafe void Reset()
	{
		HWND__* hwnd = *(HWND__**)((byte*)owner + 32);
		pos = (__POSITION*)(NativeMethods.SendMessageW(hwnd, LVM_GETNEXTITEM, uint.MaxValue, LVNI_SELECTED) + 1);
	}
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
	}
	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
	// Fields
	private unsafe __POSITION* pos;
	private unsafe CMessageListCtrl* owner;
	private int nItem;
}

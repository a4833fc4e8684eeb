/*
 * Exposes a native window handle to WinForms code through IWin32Window.
 */
using System;
using System.Windows.Forms;

namespace Microsoft.VisualC.MFC;

public unsafe class CWin32Window : IWin32Window
{
	private HWND__* m_hWnd;

	public virtual IntPtr Handle => (IntPtr)m_hWnd;

	public CWin32Window(HWND__* hWnd)
	{
		m_hWnd = hWnd;
	}
}

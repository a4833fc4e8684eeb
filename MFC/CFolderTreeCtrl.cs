/*
 * Lets managed event sources call into a native folder tree control. A managed proxy object holds
 * a raw pointer to the native struct, and each handler checks that pointer and then forwards the
 * event to a native function. Once detach clears the pointer, any later event throws
 * ArgumentNullException instead of calling native code with a null target.
 */
using Microsoft.VisualC;
using Microsoft.VisualC.StlClrWrapper;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AfxCwMessage;
using TalnoMex.iHunter;
using Runtime;
using Microsoft.VisualC.ExpHelper;
using BCLDebug = System.Diagnostics.Debug;
using CrtDebug = Microsoft.VisualC.Debug;
using HWND = System.IntPtr;
[StructLayout(LayoutKind.Sequential, Size = 104), DebugInfoInPDB, NativeCppClass, MiscellaneousBits(64)]
internal struct CFolderTreeCtrl
{
	public class delegate_proxy_type
	{
		/// <summary>
		/// Null until the constructor sets it, and null again after detach. The handlers copy it
		/// into a local once, so the null check and the native call use the same value.
		/// </summary>
		private unsafe CFolderTreeCtrl* m_p_native_target;
		public unsafe delegate_proxy_type(CFolderTreeCtrl* pNativeTarget)
		{
			m_p_native_target = pNativeTarget;
		}
		public unsafe void detach()
		{
			m_p_native_target = null;
		}
		public unsafe void OnMessageChanged(object arg0, MessageEventArgs arg1)
		{
			CFolderTreeCtrl* target = m_p_native_target;
			if (target == null)
			{
				throw new ArgumentNullException("Delegate call failed: Native sink was not attached or has already detached from the managed proxy (m_p_native_target == NULL). Hint: see if native sink was destructed or not constructed properly");
			}
			NativeMethods.CFolderTreeCtrlOnMessageChanged(target, arg0, arg1);
		}
		public unsafe void OnFolderChanged(object arg0, FolderEventArgs arg1)
		{
			CFolderTreeCtrl* target = m_p_native_target;
			if (target == null)
			{
				throw new ArgumentNullException("Delegate call failed: Native sink was not attached or has already detached from the managed proxy (m_p_native_target == NULL). Hint: see if native sink was destructed or not constructed properly");
			}
			// The event arguments are ignored: any folder change makes the tree reload, with flag
			// 1.
			NativeMethods.CFolderTreeCtrlReload(target, 1);
		}
	}
}

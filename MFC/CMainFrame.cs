/*
 * Forwards a managed task-completion event to the native main frame through a proxy that holds a
 * raw pointer to it. The handler passes the sender and the event arguments through unchanged.
 */
using AfxCw;
using TalnoMex.iHunter;
using TalnoMex.iHunter.UI;
using Microsoft.VisualC;
using Microsoft.VisualC.StlClrWrapper;
using Runtime;
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using IntPtr = System.IntPtr;
[NativeCppClass, MiscellaneousBits(64), StructLayout(LayoutKind.Sequential, Size = 26704), DebugInfoInPDB]
internal struct CMainFrame
{
	public class delegate_proxy_type
	{
		private unsafe CMainFrame* m_p_native_target;
		public unsafe delegate_proxy_type(CMainFrame* pNativeTarget)
		{
			m_p_native_target = pNativeTarget;
		}
		public unsafe void detach()
		{
			// After this, OnTaskComplete throws ArgumentNullException instead of passing a null
			// frame to native code.
			m_p_native_target = null;
		}
		public unsafe void OnTaskComplete(object arg0, TaskCompleteEventArgs arg1)
		{
			CMainFrame* target = m_p_native_target;
			if (target == null)
			{
				throw new ArgumentNullException("Delegate call failed: Native sink was not attached or has already detached from the managed proxy (m_p_native_target == NULL). Hint: see if native sink was destructed or not constructed properly");
			}
			NativeMethods.CMainFrameOnTaskComplete(target, arg0, arg1);
		}
	}
}

/*
 * Routes managed plugin error events to the native application object through a proxy holding a
 * raw pointer to it. After detach clears that pointer, a late error event throws
 * ArgumentNullException instead of reaching native code.
 */
using TalnoMex.iHunter;
using Microsoft.VisualC;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
[StructLayout(LayoutKind.Sequential, Size = 564), MiscellaneousBits(64), UnsafeValueType, DebugInfoInPDB, NativeCppClass]
internal struct CWindowsGuiApp
{
	public class delegate_proxy_type
	{
		private unsafe CWindowsGuiApp* m_p_native_target;
		public unsafe delegate_proxy_type(CWindowsGuiApp* pNativeTarget)
		{
			m_p_native_target = pNativeTarget;
		}
		public unsafe void detach()
		{
			m_p_native_target = null;
		}
		public unsafe void OnErrorOccur(object arg0, PluginErrorEventArgs arg1)
		{
			CWindowsGuiApp* target = m_p_native_target;
			if (target == null)
			{
				throw new ArgumentNullException("Delegate call failed: Native sink was not attached or has already detached from the managed proxy (m_p_native_target == NULL). Hint: see if native sink was destructed or not constructed properly");
			}
			// The sender and the error details are forwarded unchanged.
			NativeMethods.CWindowsGuiAppOnErrorOccur(target, arg0, arg1);
		}
	}
}

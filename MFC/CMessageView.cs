/*
 * Bridges events from managed message controls into a native message view. A proxy keeps a raw
 * pointer to the view, and every handler first rejects a pointer that is null, whether never set
 * or detached. Each handler then forwards to a native function. The exception is the activation
 * handler: it first records the activated provider inside the native object, then asks the view to
 * activate it.
 */
using AfxCw;
using AfxCwMessage;
using TalnoMex.iHunter;
using TalnoMex.iHunter.UI;
using Microsoft.VisualC;
using Microsoft.VisualC.StlClrWrapper;
using Runtime;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualC.ExpHelper;
using BCLDebug = System.Diagnostics.Debug;
using CrtDebug = Microsoft.VisualC.Debug;
using ArrayList = System.Collections.ArrayList;
using IntPtr = System.IntPtr;
[NativeCppClass, StructLayout(LayoutKind.Sequential, Size = 208), MiscellaneousBits(64), DebugInfoInPDB]
internal struct CMessageView
{
	public class delegate_proxy_type
	{
		private unsafe CMessageView* m_p_native_target;
		public unsafe delegate_proxy_type(CMessageView* pNativeTarget)
		{
			m_p_native_target = pNativeTarget;
		}
		public unsafe void detach()
		{
			// Clears the target, so every handler called afterwards throws ArgumentNullException.
			m_p_native_target = null;
		}
		public unsafe void OnUpdateElementUI(object arg0, CommandUIEventArgs arg1)
		{
			CMessageView* target = m_p_native_target;
			if (target == null)
			{
				throw new ArgumentNullException("Delegate call failed: Native sink was not attached or has already detached from the managed proxy (m_p_native_target == NULL). Hint: see if native sink was destructed or not constructed properly");
			}
			NativeMethods.CMessageViewOnUpdateElementUI(target, arg0, arg1);
		}
		public unsafe void OnControlCreated(object arg0, MessageControlEventArgs arg1)
		{
			CMessageView* target = m_p_native_target;
			if (target == null)
			{
				throw new ArgumentNullException("Delegate call failed: Native sink was not attached or has already detached from the managed proxy (m_p_native_target == NULL). Hint: see if native sink was destructed or not constructed properly");
			}
			NativeMethods.CMessageViewOnControlCreated(target, arg0, arg1);
		}
		public unsafe void OnControlActived(object arg0, MessageControlEventArgs arg1)
		{
			CMessageView* target = m_p_native_target;
			if (target == null)
			{
				throw new ArgumentNullException("Delegate call failed: Native sink was not attached or has already detached from the managed proxy (m_p_native_target == NULL). Hint: see if native sink was destructed or not constructed properly");
			}
			// The provider id is copied into the view's own storage first. That stored copy, not
			// the event's, is what gets passed to activation, together with flag 1.
			Guid providerGuid = arg1.ProviderGuid;
			// Byte offset 192 in the 208-byte native struct: the 16-byte Guid fills its last 16
			// bytes, 192 through 207.
			Guid* activeProvider = (Guid*)((byte*)target + 192);
			*activeProvider = providerGuid;
			NativeMethods.CMessageViewActivateProvider(target, *activeProvider, 1);
		}
		public unsafe void OnAttachmentClick(object arg0, AttachmentClickEventArgs arg1)
		{
			CMessageView* target = m_p_native_target;
			if (target == null)
			{
				throw new ArgumentNullException("Delegate call failed: Native sink was not attached or has already detached from the managed proxy (m_p_native_target == NULL). Hint: see if native sink was destructed or not constructed properly");
			}
			NativeMethods.CMessageViewOnAttachmentClick(target, arg0, arg1);
		}
	}
}

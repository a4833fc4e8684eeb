/*
 * Bridges a native MFC application object and managed code by reading and writing its fields at
 * fixed byte offsets. SaveGlobalSettings copies nine settings into an XML document and hands the
 * text to the LocalClient reached through the GCHandle stored at offset 232. DisposeLocalClient
 * later disposes that same client. The FreeGCHandle overloads and GetDelegateProxy manage GCHandle
 * slots inside native structures, and the remaining helpers supply fixed defaults.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Xml;
using System.Xml.XPath;
using ATL;
using TalnoMex.iHunter;
using msclr;

internal partial class Module1
{
	[DllImport("", EntryPoint = "", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static unsafe extern char* btk(ce* thisP);

	internal static unsafe void SaveGlobalSettings(CWindowsGuiApp* pThis)
	{
		XmlDocument xmlDocument = new XmlDocument();
		// The root is created without a namespace, so the bare-name XPath queries below match its
		// children.
		XmlNode xmlNode = xmlDocument.CreateElement("GlobalSettings");
		xmlDocument.AppendChild(xmlNode);
		XPathNavigator navigator = xmlDocument.DocumentElement.CreateNavigator();
		string prefix = navigator.Prefix;
		string namespaceUri = navigator.LookupNamespace(prefix);
		// All nine children must exist before the selects below; a missing one would make
		// SelectSingleNode return null and the following SetTypedValue call throw.
		navigator.AppendChildElement(prefix, "AutoUpdate", namespaceUri, string.Empty);
		navigator.AppendChildElement(prefix, "UpdateInterval", namespaceUri, string.Empty);
		navigator.AppendChildElement(prefix, "CheckExists", namespaceUri, string.Empty);
		navigator.AppendChildElement(prefix, "ColorScheme", namespaceUri, string.Empty);
		navigator.AppendChildElement(prefix, "TimeSpan", namespaceUri, string.Empty);
		navigator.AppendChildElement(prefix, "ScreenTip", namespaceUri, string.Empty);
		navigator.AppendChildElement(prefix, "PersonalName", namespaceUri, string.Empty);
		navigator.AppendChildElement(prefix, "UseSysLang", namespaceUri, string.Empty);
		navigator.AppendChildElement(prefix, "DownloadAttachments", namespaceUri, string.Empty);
		XPathNavigator xpathNavigator = navigator.SelectSingleNode("AutoUpdate");
		// A nonzero byte at offset 520 is written as "true" and zero as "false"; the other flag
		// bytes below follow the same rule.
		xpathNavigator.SetTypedValue(*((byte*)pThis + 520) != 0);
		xpathNavigator = navigator.SelectSingleNode("UpdateInterval");
		xpathNavigator.SetTypedValue(*(int*)((byte*)pThis + 524));
		xpathNavigator = navigator.SelectSingleNode("CheckExists");
		xpathNavigator.SetTypedValue(*((byte*)pThis + 528) != 0);
		xpathNavigator = navigator.SelectSingleNode("ColorScheme");
		xpathNavigator.SetTypedValue(*(int*)((byte*)pThis + 532));
		xpathNavigator = navigator.SelectSingleNode("ScreenTip");
		// Element order in the output follows the appends above, not the order of these offset
		// reads.
		xpathNavigator.SetTypedValue(*(int*)((byte*)pThis + 540));
		xpathNavigator = navigator.SelectSingleNode("TimeSpan");
		xpathNavigator.SetTypedValue(*(int*)((byte*)pThis + 536));
		// btk yields a character pointer for the field at offset 544, and the string constructor
		// copies characters up to the terminating null.
		string personalName = new string(Module1.btk((ce*)((byte*)pThis + 544)));
		xpathNavigator = navigator.SelectSingleNode("PersonalName");
		xpathNavigator.SetTypedValue(personalName);
		xpathNavigator = navigator.SelectSingleNode("UseSysLang");
		xpathNavigator.SetTypedValue(*((byte*)pThis + 548) != 0);
		xpathNavigator = navigator.SelectSingleNode("DownloadAttachments");
		xpathNavigator.SetTypedValue(*((byte*)pThis + 549) != 0);
		((LocalClient)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)pThis + 232))).Target).GlobalSettings = xmlDocument.OuterXml;
	}

	/// <summary>
	/// Returns 1 whether or not a client was present; a null Target is skipped rather than
	/// disposed.
	/// </summary>
	internal static unsafe int DisposeLocalClient(CWindowsGuiApp* pThis)
	{
		IDisposable disposable = (IDisposable)GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)pThis + 232))).Target;
		if (disposable != null)
		{
			disposable.Dispose();
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal static unsafe void FreeGCHandle(cg* pt)
	{
		// Frees the handle stored in the first four bytes, then zeroes the slot so it no longer
		// refers to the freed handle.
		GCHandle.FromIntPtr(new IntPtr(*(int*)pt)).Free();
		*(int*)pt = 0;
	}

	[DebuggerStepThrough]
	internal static unsafe void FreeGCHandle(cz* pt)
	{
		GCHandle.FromIntPtr(new IntPtr(*(int*)pt)).Free();
		*(int*)pt = 0;
	}

	[DebuggerStepThrough]
	internal static unsafe void FreeGCHandle(da* pt)
	{
		GCHandle.FromIntPtr(new IntPtr(*(int*)pt)).Free();
		*(int*)pt = 0;
	}

	/// <summary>
	/// Creates the proxy lazily on first use and caches it in the handle at offset 4; later calls
	/// return the cached proxy and ignore pNativeTarget.
	/// </summary>
	internal static unsafe CWindowsGuiApp.delegate_proxy_type GetDelegateProxy(delegate_map.@internal.au* pT, CWindowsGuiApp* pNativeTarget)
	{
		GCHandle gchandle = GCHandle.FromIntPtr(new IntPtr(*(int*)((byte*)pT + 4)));
		if (gchandle.Target == null)
		{
			gchandle.Target = new CWindowsGuiApp.delegate_proxy_type(pNativeTarget);
		}
		return (CWindowsGuiApp.delegate_proxy_type)gchandle.Target;
	}

	[DebuggerStepThrough]
	internal static unsafe void FreeGCHandle(av* pt)
	{
		GCHandle.FromIntPtr(new IntPtr(*(int*)pt)).Free();
		*(int*)pt = 0;
	}

	internal static unsafe void EmptyAppHandler(CWinAppEx* pThis)
	{
	}

	/// <summary>
	/// Always returns 0 and ignores both arguments.
	/// </summary>
	internal static unsafe int DefaultAppWindowHandler(CWinAppEx* pThis, CWnd* startIfNull)
	{
		return 0;
	}

	/// <summary>
	/// Returns the same pointer it was given, so the call can be used inline.
	/// </summary>
	internal static unsafe CMFCToolTipInfo* InitToolTipInfo(CMFCToolTipInfo* pt)
	{
		// Treats the structure as an int array, so it must span at least 52 bytes for these
		// thirteen writes.
		int* fields = (int*)pt;
		fields[0] = 0;
		fields[1] = 1;
		fields[2] = 1;
		fields[3] = 0;
		fields[4] = 1;
		fields[5] = 1;
		fields[6] = 0;
		fields[7] = 200;
		fields[8] = -1;
		fields[9] = -1;
		fields[10] = -1;
		fields[11] = -1;
		fields[12] = -1;
		return pt;
	}
}

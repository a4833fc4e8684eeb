/*
 * Provides the static helpers behind a mixed managed and native MFC module. These cover startup
 * and unload bookkeeping for the C runtime, a use-counted monitor lock, per-domain exit lists, and
 * thin bodies for window, frame, pane and document members that act through raw pointers. Startup
 * in aoj counts itself in referenceCount and keeps a step message in a GCHandle slot through
 * SetExceptionMessage; on failure it unwinds through aoi and reports the last stored message.
 * Unloading goes through OnUnload, which runs the app-domain exit callback once and calls aog when
 * the count reaches zero. Many members read or write fields at fixed byte offsets of the native
 * object, so those offsets must match the native layout.
 */
#pragma warning disable 1591

using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Threading;
using b;

internal partial class Module1
{
    #region Methods

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ank()
    {
        // Returns true when the DLL-main reason still equals uint.MaxValue or a vcclrit reason
        // other than uint.MaxValue is recorded. Otherwise it is true only for DLL-main reasons
        // other than 0 and 1. For example, DLL-main reason 1 with vcclrit reason uint.MaxValue
        // yields false, while reason 2 yields true.
        if (__native_dllmain_reason == uint.MaxValue)
        {
            return true;
        }
        if (__native_vcclrit_reason != uint.MaxValue)
        {
            return true;
        }
        return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
    }
    internal static unsafe int anl(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool NeedsInitialization()
    {
        // && binds tighter than ||, so initialization is needed when anm holds and gj is clear, or
        // when ann holds, gl is clear and the native startup state is still uninitialized. aof
        // clears both gj and gl, so after teardown this can report true again.
        return anm() && !gj || ann() && !gl && __native_startup_state == __enative_startup_state.__uninitialized;
    }
    internal static unsafe void anq()
    {
        gb = null;
    }
    internal static void ResetUnloadHandled()
    {
        unloadHandled = 0;
    }
    internal static void ans()
    {
        fw = false;
    }
    internal static void ant()
    {
        // Each of these four methods resets one Progress.State field to its default value and
        // touches no other state.
        ge = default(global::b.Progress.State);
    }
    internal static void anu()
    {
        fz = default(global::b.Progress.State);
    }
    internal static void anv()
    {
        gh = default(global::b.Progress.State);
    }
    internal static void anw()
    {
        fu = default(global::b.Progress.State);
    }
    internal static unsafe void any(global::b.LanguageSupport* p)
    {
        // The message is stored before anp runs, so an exception thrown inside anp is reported by
        // aoj's catch with this text.
        SetExceptionMessage((global::d*)p, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        anp();
    }
    [DebuggerStepThrough]
    internal static unsafe void aoc(global::b.LanguageSupport* p)
    {
        SetExceptionMessage((global::d*)p, "The C++ module failed to load during registration for the unload events.\n");
        // The step message is stored before bok registers OnUnload, so an exception from the
        // registration is reported with this text rather than an earlier one.
        bok(new EventHandler(OnUnload));
    }
    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
    }
    internal static unsafe int aof(void* cookie)
    {
        // The exit callback runs before any flag changes. Clearing gj and gl here lets
        // NeedsInitialization report true again on a later load.
        _exit_callback();
        gj = false;
        // The C runtime teardown runs only when startedCRuntime records that this module started it. The
        // startup state is then reset to uninitialized so a later load can initialize again.
        if (startedCRuntime)
        {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            startedCRuntime = false;
        }
        gl = false;
        return 0;
    }
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [PrePrepareMethod]
    internal static unsafe void OnUnload(object source, EventArgs arguments)
    {
        // The exchange on unloadHandled means only the first unload notification gets past this check. Later
        // events, or ones racing on other threads, see 1 and return, so the exit callbacks never
        // run twice. Clearing gb or unloadHandled elsewhere re-arms this handler.
        if (gb != null && Interlocked.Exchange(ref unloadHandled, 1) == 0)
        {
            // The decrement comes before the callback so the outcome for this caller is fixed
            // first. A count of 1 drops to 0 and leads to aog; a count of 2 drops to 1 and does
            // not.
            bool lastReference = Interlocked.Decrement(ref referenceCount) == 0;
            _app_exit_callback();
            if (lastReference)
            {
                aog();
            }
        }
    }
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void aoi(global::b.LanguageSupport* p, Exception innerException)
    {
        try
        {
            // This mirrors OnUnload for the failure path. Any exception from the cleanup is combined
            // with the original startup error rather than replacing it.
            bool lastReference = Interlocked.Decrement(ref referenceCount) == 0;
            RunAppExitCallback();
            if (lastReference)
            {
                aog();
            }
        }
        catch (Exception exception)
        {
            boj(innerException, exception);
        }
    }
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void aoj(global::b.LanguageSupport* pThis)
    {
        // counted starts false, so an exception from SetExceptionMessage, raised before the
        // increment, skips the undo in the catch.
        bool counted = false;
        // Marks the following try as a constrained execution region, so the runtime prepares its
        // catch and finally ahead of time and they can run under resource pressure.
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetExceptionMessage((global::d*)pThis, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            // The increment sits in an empty try with the work in the finally. A thread abort
            // therefore cannot land between bumping referenceCount and setting counted. The catch block relies
            // on counted matching what was actually done to referenceCount.
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref referenceCount);
                counted = true;
            }
            // Any exception escaping aod reaches the catch below with counted already true, so the
            // count taken above is released through aoi.
            aod(pThis);
        }
        catch (Exception exception)
        {
            // Only undo the count if it was taken. Calling aoi without the increment would push referenceCount
            // below the number of live registrations and could trigger aog too early.
            if (counted)
            {
                aoi(pThis, exception);
            }
            // The message read back here is the last one stored by SetExceptionMessage. It therefore names the
            // step that failed, such as the default-domain or unload-event registration, not just
            // the generic text set above.
            boh(GetExceptionMessage((global::d*)pThis), exception);
        }
    }
    internal static unsafe global::b.LanguageSupport* aok(global::b.LanguageSupport* pThis)
    {
        // The GCHandle slot at the start of pThis is created here. SetExceptionMessage and
        // GetExceptionMessage cast that slot back to a handle, and aol releases it.
        AllocGCHandle((global::d*)pThis);
        return pThis;
    }
    internal static unsafe void aol(global::b.LanguageSupport* pThis)
    {
        FreeGCHandle((global::d*)pThis);
    }
    /// <summary>
    /// GCHandle.Alloc(null) makes a normal handle with no target. Its IntPtr form is written into
    /// the first pointer-sized bytes of the native object, and the accessors below cast it back
    /// from there.
    /// </summary>
    [DebuggerStepThrough]
    internal static unsafe global::d* AllocGCHandle(global::d* pThis)
    {
        *(IntPtr*)pThis = (IntPtr)GCHandle.Alloc(null);
        return pThis;
    }
    [DebuggerStepThrough]
    internal static unsafe void FreeGCHandle(global::d* pThis)
    {
        // The handle is freed and then the stored IntPtr is zeroed, so the native slot no longer
        // carries the released handle value.
        GCHandle handle = (GCHandle)(*(IntPtr*)pThis);
        handle.Free();
        *(IntPtr*)pThis = IntPtr.Zero;
    }
    [DebuggerStepThrough]
    internal static unsafe global::d* SetExceptionMessage(global::d* pThis, String exceptionMessage)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)pThis);
        // The handle keeps the string reachable by the garbage collector while only a raw native
        // pointer refers to the slot.
        handle.Target = exceptionMessage;
        return pThis;
    }
    internal static unsafe String GetExceptionMessage(global::d* pThis)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)pThis);
        return (String)handle.Target;
    }
    [DebuggerStepThrough]
    internal static unsafe ValueType GetLockHandle()
    {
        // lockHandle holds a GCHandle as a raw pointer, and null means there is none. The result
        // is boxed as ValueType so that null can be returned in that case.
        if (lockHandle != null)
        {
            return GCHandle.FromIntPtr(new IntPtr(lockHandle));
        }
        return null;
    }
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool LockExists()
    {
        // Presence is judged by GetLockObject, not by lockHandle directly.
        return GetLockObject() != null;
    }
    [DebuggerStepThrough]
    internal static unsafe void aow()
    {
        // The first caller creates the lock object and restarts the use count at 0 before the
        // increment, so lockUseCount is 1 after that call. Each later call only adds 1.
        if (!LockExists())
        {
            object lockObject = new object();
            lockHandle = null;
            SetLockObject(lockObject);
            lockUseCount = 0;
        }
        lockUseCount = lockUseCount + 1;
    }
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool EnterLock()
    {
        bool entered = false;
        // Returns false without blocking when no lock object exists.
        if (LockExists())
        {
            Monitor.Enter(GetLockObject());
            entered = true;
        }
        return entered;
    }
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ExitLock()
    {
        bool exited = false;
        if (LockExists())
        {
            // Monitor.Exit on an object the current thread does not hold throws
            // SynchronizationLockException, so ExitLock belongs after a successful EnterLock on
            // the same thread.
            Monitor.Exit(GetLockObject());
            exited = true;
        }
        return exited;
    }
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool aoz()
    {
        // Takes one use of the lock through aow and reports whether the lock object exists
        // afterwards. Both _initatexit methods gate their allocation on this result.
        aow();
        return LockExists();
    }
    [DebuggerStepThrough]
    internal static void apa()
    {
        // The lock is released through aou only when the count returns to zero. An unmatched apa
        // would drive lockUseCount negative and never release it.
        lockUseCount = lockUseCount - 1;
        if (lockUseCount == 0)
        {
            aou();
        }
    }
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_m()
    {
        int result = 0;
        if (aoz())
        {
            // 128 bytes with a recorded size of 32 gives 4 bytes per entry. Begin and end start
            // equal, which marks an empty list. The begin pointer is stored in its _encode_pointer
            // form. The method returns 1 only when aoz succeeded and 0 otherwise.
            IntPtr buffer = Marshal.AllocHGlobal(128);
            __onexitbegin_m = (delegate*<void>*)_encode_pointer(buffer.ToPointer());
            __onexitend_m = __onexitbegin_m;
            __exit_list_size_m = 32;
            result = 1;
        }
        return result;
    }
    [DebuggerStepThrough]
    internal static unsafe int _initatexit_app_domain()
    {
        // Unlike _initatexit_m, this returns 1 even when aoz reports no lock and nothing is
        // allocated.
        if (aoz())
        {
            IntPtr buffer = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(buffer.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }
        return 1;
    }
    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        // The module is found through a type defined in this assembly, which gives the handle that
        // ResolveFunctionPointer resolves tokens against.
        return typeof(global::b.ThisModule).Module.ModuleHandle;
    }
    [DebuggerStepThrough]
    internal static unsafe delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
    {
        ModuleHandle module = GetThisModuleHandle();
        // The numeric value of the pointer argument is truncated to int and resolved as a method
        // token in this module. GetFunctionPointer then yields the entry point of that method.
        RuntimeMethodHandle method = module.ResolveMethodHandle((int)methodToken);
        IntPtr functionPointer = method.GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }
    internal static unsafe int apd(global::CWnd* pThis, global::tagCREATESTRUCTW* lpCreateStruct)
    {
        return bom(pThis);
    }
    internal static unsafe void ape(void* p)
    {
        // ape has the delegate*<void*, void> shape that CreateMessageDoc passes to
        // ___CxxCallUnwindDelDtor for releasing raw memory.
        delete(p);
    }
    internal static unsafe void apg(global::CObject* pThis, global::CArchive* ar)
    {
    }
    internal static unsafe void aph(global::CObject* pThis)
    {
    }
    internal static unsafe void api(global::CObject* pThis, global::CDumpContext* dc)
    {
    }
    internal static unsafe void DoDataExchange(global::CWnd* pThis, global::CDataExchange* pDX)
    {
    }
    internal static unsafe void apk(global::CWnd* pThis)
    {
        // The window handle is read from byte offset 32 of the native CWnd. apk passes 0 to
        // EnableWindow to disable the window, and apl passes 1 to enable it.
        EnableWindow(*(global::HWND__**)((byte*)pThis + 32), 0);
    }
    internal static unsafe void apl(global::CWnd* pThis)
    {
        EnableWindow(*(global::HWND__**)((byte*)pThis + 32), 1);
    }
    internal static unsafe global::CRuntimeClass* apn()
    {
        return bti();
    }
    internal static unsafe global::AFX_MSGMAP* GetMessageMap(global::CChildFrame* pThis)
    {
        return apq();
    }
    internal static unsafe int apt(global::CChildFrame* pThis, global::tagCREATESTRUCTW* cs)
    {
        // Normalizes any nonzero result from bte to exactly 1.
        return bte((global::CMDIChildWndEx*)pThis, cs) != 0 ? 1 : 0;
    }
    internal static unsafe void apu(global::CChildFrame* pThis)
    {
        // A message is posted only when the int at offset 840 is nonzero. apu and apv differ only
        // in the value passed as wParam. PostMessageW queues the message and returns without
        // waiting for it to be handled.
        if (*(int*)((byte*)pThis + 840) != 0)
        {
            PostMessageW(*(global::HWND__**)((byte*)pThis + 32), 273u, 58116u, 0);
        }
    }
    internal static unsafe void apv(global::CChildFrame* pThis)
    {
        if (*(int*)((byte*)pThis + 840) != 0)
        {
            PostMessageW(*(global::HWND__**)((byte*)pThis + 32), 273u, 58112u, 0);
        }
    }
    /// <summary>
    /// apx, apy and apz return fixed values and ignore the state of pThis.
    /// </summary>
    internal static unsafe int apx(global::CMDIChildWndEx* pThis)
    {
        return 0;
    }
    internal static unsafe int apy(global::CMDIChildWndEx* pThis)
    {
        return 1;
    }
    internal static unsafe int apz(global::CMDIChildWndEx* pThis)
    {
        return 1;
    }
    internal static unsafe int aqa(global::CMDIChildWndEx* pThis, global::CMFCToolBarButton* pButton, global::ATL.bx* pImages)
    {
        return 0;
    }
    internal static unsafe void* aqb(uint size)
    {
        return @new(size);
    }
    internal static unsafe global::CRuntimeClass* aqh()
    {
        return buo();
    }
    internal static unsafe void aqm(global::CFolderTreeCtrl* pThis, global::tagNMHDR* pNMHDR, int* pResult)
    {
        // The pointer stored at byte 52 of the notification is released and that field is then set
        // to null, so the structure no longer holds the freed pointer. The handler reports 0
        // through pResult.
        delete(*(void**)((byte*)pNMHDR + 52));
        *(void**)((byte*)pNMHDR + 52) = null;
        *pResult = 0;
    }
    internal static unsafe void aqu(global::CFolderTreeCtrl* pThis, object sender, global::TalnoMex.iHunter.MessageEventArgs args)
    {
        // The tree is rebuilt only when the int at offset 84 is zero. The rebuild is bracketed by
        // two SendMessageW calls with message 11, wParam 0 before and 1 after. The root passed to
        // aqn comes from a message 4362 query. sender and args are not consulted.
        if (*(int*)((byte*)pThis + 84) == 0)
        {
            SendMessageW(*(global::HWND__**)((byte*)pThis + 32), 11u, 0u, 0);
            global::_TREEITEM* root = (global::_TREEITEM*)SendMessageW(*(global::HWND__**)((byte*)pThis + 32), 4362u, 0u, 0);
            aqn(pThis, root);
            SendMessageW(*(global::HWND__**)((byte*)pThis + 32), 11u, 1u, 0);
        }
    }
    internal static unsafe global::AFX_MSGMAP* GetMessageMap(global::CFolderTreeCtrl* pThis)
    {
        return aqw();
    }
    internal static unsafe global::TalnoMex.iHunter.LocalClient GetLocalClient(global::cg* pThis)
    {
        // The cg slot holds a GCHandle, and the cast throws InvalidCastException if its target is
        // of another type.
        GCHandle handle = (GCHandle)(*(IntPtr*)pThis);
        return (global::TalnoMex.iHunter.LocalClient)handle.Target;
    }
    internal static unsafe global::CFolderTreeCtrl.delegate_proxy_type GetDelegateProxy(global::msclr.delegate_map.@internal.bi* pHandle, global::CFolderTreeCtrl* pNativeTarget)
    {
        // The handle lives 4 bytes into the map entry. The proxy is created on the first request
        // and then reused, so later calls return that same object even when they pass a different
        // pNativeTarget.
        GCHandle handle = (GCHandle)(*(IntPtr*)((byte*)pHandle + 4));
        if (handle.Target == null)
        {
            handle.Target = new global::CFolderTreeCtrl.delegate_proxy_type(pNativeTarget);
        }
        return (global::CFolderTreeCtrl.delegate_proxy_type)handle.Target;
    }
    [DebuggerStepThrough]
    internal static unsafe void FreeGCHandle(global::bl* pThis)
    {
        // Follows the same free-then-zero pattern as the d overload, applied to a different slot
        // type.
        GCHandle handle = (GCHandle)(*(IntPtr*)pThis);
        handle.Free();
        *(IntPtr*)pThis = IntPtr.Zero;
    }
    internal static unsafe int arf(global::CWnd* pThis, char* lpszText, char* lpszCaption, uint nType)
    {
        return btw(pThis, lpszText, lpszCaption, nType);
    }
    internal static unsafe String arg(char* str)
    {
        // Copies characters up to the first null terminator into a new managed string.
        return new String(str);
    }
    internal static unsafe global::HINSTANCE__* arh(global::CDllIsolationWrapperBase* pThis)
    {
        // The module handle at offset 4 is filled on the first call. GetModuleHandleW is tried
        // first, and LoadLibraryW only if that returns null. The byte at offset 8 is 1 only when
        // LoadLibraryW succeeded here. If both calls return null, the cache stays null and the
        // next call tries again.
        if (*(global::HINSTANCE__**)((byte*)pThis + 4) == null)
        {
            global::ATL.ce* moduleName = (global::ATL.ce*)((byte*)pThis + 12);
            global::HINSTANCE__* module = GetModuleHandleW(bua(moduleName));
            *(global::HINSTANCE__**)((byte*)pThis + 4) = module;
            if (module == null)
            {
                module = LoadLibraryW(bua(moduleName));
                *(global::HINSTANCE__**)((byte*)pThis + 4) = module;
                *(sbyte*)((byte*)pThis + 8) = (sbyte)(module != null ? 1 : 0);
            }
        }
        return *(global::HINSTANCE__**)((byte*)pThis + 4);
    }
    internal static unsafe void arp(String str, char* buf)
    {
        // The string is copied to unmanaged memory, then into buf with a size of str.Length + 1 to
        // cover the terminator, and the temporary copy is freed. For "abc" the size passed is 4.
        char* nativeString = (char*)Marshal.StringToHGlobalAuto(str).ToPointer();
        wcscpy_s(buf, (uint)(str.Length + 1), nativeString);
        Marshal.FreeHGlobal((IntPtr)nativeString);
    }
    internal static unsafe global::CRuntimeClass* arr()
    {
        return cci();
    }
    internal static unsafe int arz(global::CMainFrame* pThis, global::tagCREATESTRUCTW* lpCreateStruct)
    {
        // Returns 0 without touching the style when cbs fails. Otherwise it ORs the 0x02000000 bit
        // into the int at offset 32 of the create structure and returns 1.
        if (cbs((global::CMDIFrameWndEx*)pThis, lpCreateStruct) == 0)
        {
            return 0;
        }
        *(int*)((byte*)lpCreateStruct + 32) |= 0x02000000;
        return 1;
    }
    /// <summary>
    /// ask, asl and asm each store a different value in the same int at offset 10800, so the last
    /// one called wins. asn and aso do the same for the int at offset 10804.
    /// </summary>
    internal static unsafe void ask(global::CMainFrame* pThis)
    {
        *(int*)((byte*)pThis + 10800) = 32795;
    }
    internal static unsafe void asl(global::CMainFrame* pThis)
    {
        *(int*)((byte*)pThis + 10800) = 32944;
    }
    internal static unsafe void asm(global::CMainFrame* pThis)
    {
        *(int*)((byte*)pThis + 10800) = 32797;
    }
    internal static unsafe void asn(global::CMainFrame* pThis)
    {
        *(int*)((byte*)pThis + 10804) = 32948;
    }
    internal static unsafe void aso(global::CMainFrame* pThis)
    {
        *(int*)((byte*)pThis + 10804) = 32947;
    }
    internal static unsafe void asr(global::CMainFrame* pThis)
    {
        // The GCHandle at offset 26664 must target a Windows Forms Control, and Show makes that
        // control visible.
        GCHandle handle = (GCHandle)(*(IntPtr*)((byte*)pThis + 26664));
        ((global::System.Windows.Forms.Control)handle.Target).Show();
    }
    internal static unsafe void atb(global::CMainFrame* pThis)
    {
    }
    internal static unsafe void atk(global::CMainFrame* pThis)
    {
        // The folder tree embedded at offset 25420 goes through aqo with argument 1 before aui
        // runs on the frame.
        aqo((global::CFolderTreeCtrl*)((byte*)pThis + 25420), 1);
        aui(pThis);
    }
    internal static unsafe global::AFX_MSGMAP* GetMessageMap(global::CMainFrame* pThis)
    {
        return ato();
    }
    internal static unsafe void aul(global::CMainFrame* pThis)
    {
    }
    internal static unsafe void aum(global::CMainFrame* pThis)
    {
    }
    internal static unsafe void aun(global::CMainFrame* pThis)
    {
    }
    /// <summary>
    /// Flips the int at offset 26700: zero becomes 1 and any nonzero value becomes 0.
    /// </summary>
    internal static unsafe void auo(global::CMainFrame* pThis)
    {
        *(int*)((byte*)pThis + 26700) = *(int*)((byte*)pThis + 26700) == 0 ? 1 : 0;
    }
    internal static unsafe void auq(global::CMainFrame* pThis, global::CCmdUI* pCmdUI)
    {
    }
    internal static unsafe void auu(global::CMainFrame* pThis)
    {
        // Walks list items with repeated SendMessageW calls using message 4108 and flag 2,
        // starting from uint.MaxValue. Each reply is stored plus one, so a reply of -1 becomes 0
        // and ends the loop. The next index is fetched before azp handles the current item. For
        // replies 3, 7 and then -1, azp receives items 3 and 7.
        int next = (int)SendMessageW(*(global::HWND__**)((byte*)pThis + 21348), 4108u, uint.MaxValue, 2) + 1;
        if (next != 0)
        {
            global::CMessageListCtrl* listCtrl = (global::CMessageListCtrl*)((byte*)pThis + 21316);
            do
            {
                uint item = (uint)(next - 1);
                next = (int)SendMessageW(*(global::HWND__**)((byte*)pThis + 21348), 4108u, item, 2) + 1;
                azp(listCtrl, (int)item);
            } while (next != 0);
        }
    }
    internal static unsafe global::TalnoMex.iHunter.UI.TaskRunner GetTaskRunner(global::cz* pThis)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)pThis);
        return (global::TalnoMex.iHunter.UI.TaskRunner)handle.Target;
    }
    [DebuggerStepThrough]
    internal static unsafe void FreeGCHandle(global::db* pThis)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)pThis);
        handle.Free();
        *(IntPtr*)pThis = IntPtr.Zero;
    }
    internal static unsafe global::CMainFrame.delegate_proxy_type GetDelegateProxy(global::msclr.delegate_map.@internal.bj* pHandle, global::CMainFrame* pNativeTarget)
    {
        // Works like the CFolderTreeCtrl overload: the proxy is built on first use and then
        // returned for every later call.
        GCHandle handle = (GCHandle)(*(IntPtr*)((byte*)pHandle + 4));
        if (handle.Target == null)
        {
            handle.Target = new global::CMainFrame.delegate_proxy_type(pNativeTarget);
        }
        return (global::CMainFrame.delegate_proxy_type)handle.Target;
    }
    [DebuggerStepThrough]
    internal static unsafe void FreeGCHandle(global::bm* pThis)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)pThis);
        handle.Free();
        *(IntPtr*)pThis = IntPtr.Zero;
    }
    /// <summary>
    /// These frame members return fixed values and ignore their arguments.
    /// </summary>
    internal static unsafe int avb(global::CMDIFrameWndEx* pThis, global::CDockablePane* pTab)
    {
        return 1;
    }
    internal static unsafe int avc(global::CMDIFrameWndEx* pThis, global::CPaneFrameWnd* pNewMiniFrame)
    {
        return 1;
    }
    internal static unsafe int avd(global::CMDIFrameWndEx* pThis, global::CMFCPopupMenu* pMenu, global::CPane* pBar)
    {
        return 1;
    }
    internal static unsafe void ave(global::CMDIFrameWndEx* pThis, global::CDC* pDC, global::CMFCPopupMenu* menuPopup, global::CRect* rectExclude)
    {
    }
    internal static unsafe void avf(global::CMDIFrameWndEx* pThis, global::CRect* rectInPlace, global::CRect* rectDefault)
    {
    }
    internal static unsafe int avg(global::CMDIFrameWndEx* pThis, global::CDC* pDC)
    {
        return 0;
    }
    internal static unsafe int avh(global::CMDIFrameWndEx* pThis, global::CMFCToolBarButton* pButton, global::ATL.bx* pImages)
    {
        return 0;
    }
    internal static unsafe int avi(global::CMDIFrameWndEx* pThis, global::CMFCToolBarButton* pButton, global::tagTOOLINFOW* pToolInfo)
    {
        return 0;
    }
    internal static unsafe int avj(global::CMDIFrameWndEx* pThis, global::CMFCPopupMenu* pMenuPane, uint uiToolbarID)
    {
        // Delegates to the frame implementation object at offset 788 and returns 1 regardless of
        // what buz does.
        buz((global::CFrameImpl*)((byte*)pThis + 788), pMenuPane, uiToolbarID);
        return 1;
    }
    internal static unsafe int avk(global::CMDIFrameWndEx* pThis)
    {
        return *(int*)((byte*)pThis + 268);
    }
    internal static unsafe void avl(global::CMFCOutlookBar* pThis, int bAnimate)
    {
    }
    internal static unsafe int avm(global::CMFCOutlookBar* pThis, int i)
    {
        return 1;
    }
    internal static unsafe void avn(global::CMFCOutlookBar* pThis, int i)
    {
    }
    internal static unsafe void avo(global::CBaseTabbedPane* pThis, int i)
    {
    }
    internal static unsafe int avp(global::CMFCOutlookBar* pThis)
    {
        // A nonzero int at offset 876 forces a result of 1. Otherwise the flag at offset 820,
        // which avq writes, is returned as stored.
        if (*(int*)((byte*)pThis + 876) != 0)
        {
            return 1;
        }
        return *(int*)((byte*)pThis + 820);
    }
    internal static unsafe void avq(global::CBaseTabbedPane* pThis, int bEnable)
    {
        *(int*)((byte*)pThis + 820) = bEnable;
    }
    internal static unsafe global::CMFCBaseTabCtrl* avv(global::CBaseTabbedPane* pThis)
    {
        return *(global::CMFCBaseTabCtrl**)((byte*)pThis + 824);
    }
    internal static unsafe void avw(global::CDockablePane* pThis, uint i)
    {
    }
    internal static unsafe uint avx(global::CDockablePane* pThis)
    {
        return *(uint*)((byte*)pThis + 756);
    }
    internal static unsafe int avy(global::CDockablePane* pThis)
    {
        // Returns 0 only when both ints at offsets 744 and 752 are nonzero. For example, values 1
        // and 0 give 1.
        if (*(int*)((byte*)pThis + 744) != 0 && *(int*)((byte*)pThis + 752) != 0)
        {
            return 0;
        }
        return 1;
    }
    internal static unsafe int avz(global::CDockablePane* pThis)
    {
        // Reads through the anc pointer, so the result comes from a shared value rather than from
        // pThis.
        return *anc;
    }
    internal static unsafe int awc(global::CDockablePane* pThis)
    {
        return *(int*)((byte*)pThis + 684);
    }
    internal static unsafe int awd(global::CBaseTabbedPane* pThis)
    {
        return 0;
    }
    internal static unsafe int awe(global::CDockablePane* pThis)
    {
        return 1;
    }
    internal static unsafe void awf(global::CPane* pThis, int value)
    {
    }
    internal static unsafe void awg(global::CPane* pThis, int* pValue)
    {
    }
    internal static unsafe void awh(global::CDockablePane* pThis)
    {
    }
    internal static unsafe int awi(global::CPane* pThis, int nMenuResult)
    {
        return 1;
    }
    internal static unsafe int awj(global::CPane* pThis, global::CMenu* pMenu)
    {
        return 1;
    }
    /// <summary>
    /// Writes a zero width and height into the caller's result and returns that same pointer.
    /// </summary>
    internal static unsafe global::CSize* awk(global::CPane* pThis, global::CSize* result, int bVertDock)
    {
        *(int*)result = 0;
        *(int*)((byte*)result + 4) = 0;
        return result;
    }
    /// <summary>
    /// GetExclusive, SetExclusive and awn all use the int at offset 328.
    /// </summary>
    internal static unsafe int GetExclusive(global::CPane* pThis)
    {
        return *(int*)((byte*)pThis + 328);
    }
    internal static unsafe void SetExclusive(global::CPane* pThis, int bExclusive)
    {
        *(int*)((byte*)pThis + 328) = bExclusive;
    }
    internal static unsafe int awn(global::CPane* pThis)
    {
        // This is the logical inverse of GetExclusive: 1 when the exclusive flag is zero.
        return *(int*)((byte*)pThis + 328) == 0 ? 1 : 0;
    }
    internal static unsafe int awo(global::CPane* pThis)
    {
        return -1;
    }
    internal static unsafe int awq(global::CPane* pThis)
    {
        return *(int*)((byte*)pThis + 324);
    }
    internal static unsafe void awr(global::CBasePane* pThis, int bState)
    {
    }
    internal static unsafe int aws(global::CDockablePane* pThis)
    {
        return 0;
    }
    internal static unsafe int awt(global::CBasePane* pThis)
    {
        return 1;
    }
    internal static unsafe void awu(global::CBasePane* pThis, global::CPaneFrameWnd* pMiniFrame)
    {
    }
    internal static unsafe void awv(global::CBasePane* pThis)
    {
    }
    /// <summary>
    /// The first int is cx and the int at offset 4 is cy, the same layout that awk and awx zero.
    /// </summary>
    internal static unsafe global::CSize* InitSize(global::CSize* pThis, int initCX, int initCY)
    {
        *(int*)pThis = initCX;
        *(int*)((byte*)pThis + 4) = initCY;
        return pThis;
    }
    internal static unsafe global::CSize* awx(global::CBasePane* pThis, global::CSize* result, int nLength, int bVert)
    {
        *(int*)result = 0;
        *(int*)((byte*)result + 4) = 0;
        return result;
    }
    internal static unsafe void awy(global::CBasePane* pThis, global::CPaneDivider* pDivider)
    {
    }
    internal static unsafe void awz(global::CBasePane* pThis)
    {
    }
    internal static unsafe void axa(global::CBasePane* pThis, uint dwNewStyle)
    {
        *(uint*)((byte*)pThis + 116) = dwNewStyle;
    }
    /// <summary>
    /// axb replaces the whole style at offset 112, while axc below changes only its alignment bits.
    /// axi reads that style, and axa and axh use offset 116.
    /// </summary>
    internal static unsafe void axb(global::CBasePane* pThis, uint dwNewStyle)
    {
        *(uint*)((byte*)pThis + 112) = dwNewStyle;
    }
    /// <summary>
    /// -61441 is ~0xF000, so bits 12 to 15 of the style at offset 112 are cleared before
    /// dwAlignment is ORed in, and all other bits survive. For a style of 0x1234 and an alignment
    /// of 0x2000, the result is 0x2234.
    /// </summary>
    internal static unsafe void axc(global::CBasePane* pThis, uint dwAlignment)
    {
        *(int*)((byte*)pThis + 112) = *(int*)((byte*)pThis + 112) & -61441 | (int)dwAlignment;
    }
    internal static unsafe int axd(global::CDockablePane* pThis)
    {
        return *(int*)((byte*)pThis + 708);
    }
    internal static unsafe int axe(global::CBasePane* pThis)
    {
        return 1;
    }
    internal static unsafe int axf(global::CBasePane* pThis)
    {
        // axf and axg return the masked bit itself, 4 or 8, rather than 1, so their results are
        // only meaningful as zero or nonzero.
        return *(int*)((byte*)pThis + 116) & 4;
    }
    internal static unsafe int axg(global::CBasePane* pThis)
    {
        return *(int*)((byte*)pThis + 116) & 8;
    }
    internal static unsafe uint axh(global::CBasePane* pThis)
    {
        return *(uint*)((byte*)pThis + 116);
    }
    internal static unsafe uint axi(global::CBasePane* pThis)
    {
        return *(uint*)((byte*)pThis + 112);
    }
    internal static unsafe void axj(global::CBasePane* pThis, int bState)
    {
        *(int*)((byte*)pThis + 92) = bState;
    }
    internal static unsafe int axk(global::CBasePane* pThis)
    {
        return *(int*)((byte*)pThis + 92);
    }
    internal static unsafe int axl(global::CBasePane* pThis)
    {
        return *(int*)((byte*)pThis + 88);
    }
    internal static unsafe global::CDockSite* axm(global::CBasePane* pThis)
    {
        return *(global::CDockSite**)((byte*)pThis + 140);
    }
    internal static unsafe int axn(global::CDockablePane* pThis)
    {
        return 1;
    }
    internal static unsafe uint axo(global::CBasePane* pThis)
    {
        return *(uint*)((byte*)pThis + 108);
    }
    internal static unsafe int axq(global::CMFCOutlookBar* pThis)
    {
        return 0;
    }
    internal static unsafe int axr(global::CDockablePane* pThis)
    {
        return 1;
    }
    internal static unsafe global::CWinApp* AfxGetApp()
    {
        // The application pointer is read from offset 4 of the structure returned by
        // AfxGetModuleState.
        return *(global::CWinApp**)((byte*)AfxGetModuleState() + 4);
    }
    /// <summary>
    /// Writes the alignment word at offset 108, which axo reads back.
    /// </summary>
    internal static unsafe void axv(global::CBasePane* pThis, uint dwAlignment)
    {
        *(uint*)((byte*)pThis + 108) = dwAlignment;
    }
    internal static unsafe global::CObject* CreateMessageDoc()
    {
        // 104 bytes are allocated and then constructed by axz. If axz throws, constructed stays
        // false and the finally hands the raw memory to ___CxxCallUnwindDelDtor with ape. A null
        // allocation skips construction and the method returns null.
        global::CMessageDoc* memory = (global::CMessageDoc*)@new(104u);
        bool constructed = false;
        global::CMessageDoc* document;
        try
        {
            document = memory != null ? axz(memory) : null;
            constructed = true;
        }
        finally
        {
            if (!constructed)
            {
                ___CxxCallUnwindDelDtor((delegate*<void*, void>)&ape, memory);
            }
        }
        return (global::CObject*)document;
    }
    internal static unsafe global::CRuntimeClass* axx()
    {
        return cdj();
    }
    internal static unsafe global::AFX_MSGMAP* GetMessageMap(global::CMessageDoc* pThis)
    {
        return ayd();
    }
    internal static unsafe int ayf(global::CMessageDoc* pThis)
    {
        return 0;
    }
    internal static unsafe int ayg(global::CMessageDoc* pThis, char* lpszPathName)
    {
        return 0;
    }
    internal static unsafe void aym(global::CMessageDoc* pThis, char* lpszPathName, int bAddToMRU)
    {
    }
    internal static unsafe void ays(global::CMessageDoc* pThis, global::CCmdUI* pCmdUI)
    {
    }
    [DebuggerStepThrough]
    internal static unsafe void FreeGCHandle(global::dd* pThis)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)pThis);
        handle.Free();
        *(IntPtr*)pThis = IntPtr.Zero;
    }
    /// <summary>
    /// SetModifiedFlag and IsModified share the int at offset 72 of the document.
    /// </summary>
    internal static unsafe void SetModifiedFlag(global::CDocument* pThis, int bModified)
    {
        *(int*)((byte*)pThis + 72) = bModified;
    }
    internal static unsafe int IsModified(global::CDocument* pThis)
    {
        return *(int*)((byte*)pThis + 72);
    }
    internal static unsafe global::CRuntimeClass* ayx()
    {
        return cdx();
    }
    internal static unsafe global::AFX_MSGMAP* GetMessageMap(global::CMessageListCtrl* pThis)
    {
        return azd();
    }
    internal static unsafe void azj(global::CMessageListCtrl* pThis, global::tagNMHDR* pNMHDR, int* pResult)
    {
        // The item index is read from offset 12 of the notification, and the pointer that cdo
        // returns for that item is released.
        int item = *(int*)((byte*)pNMHDR + 12);
        delete((void*)cdo((global::CListCtrl*)pThis, item));
        *pResult = 0;
    }
    [DebuggerStepThrough]
    internal static unsafe void FreeGCHandle(global::dm* pThis)
    {
        GCHandle handle = (GCHandle)(*(IntPtr*)pThis);
        handle.Free();
        *(IntPtr*)pThis = IntPtr.Zero;
    }
    internal static unsafe global::CImageList* azs(global::CListCtrl* pThis, global::CImageList* pImageList, int nImageList)
    {
        // A null image list sends a zero handle; otherwise the handle at offset 4 of the
        // CImageList is sent. btz wraps the handle that SendMessageW returns.
        global::_IMAGELIST* imageListHandle = pImageList == null ? null : *(global::_IMAGELIST**)((byte*)pImageList + 4);
        return btz((global::_IMAGELIST*)SendMessageW(*(global::HWND__**)((byte*)pThis + 32), 4099u, (uint)nImageList, (int)imageListHandle));
    }
    internal static unsafe void azu(global::CMessageListToolBar* pThis, global::CFrameWnd* __unnamed000, int bDisableIfNoHndler)
    {
        global::CWnd* target;
        // The owner window at offset 56 is preferred. Without one, the parent of the toolbar's own
        // window at offset 32 becomes the frame passed to cii.
        global::HWND__* owner = *(global::HWND__**)((byte*)pThis + 56);
        if (owner != null)
        {
            target = bup(owner);
        }
        else
        {
            target = bup(GetParent(*(global::HWND__**)((byte*)pThis + 32)));
        }
        cii((global::CMFCToolBar*)pThis, (global::CFrameWnd*)target, bDisableIfNoHndler);
    }
    internal static unsafe int azv(global::CMessageListToolBar* pThis)
    {
        return 0;
    }
    internal static unsafe void azx(global::CMessageListToolBar* pThis)
    {
        cie((global::CMFCToolBar*)pThis);
    }
    internal static unsafe global::AFX_MSGMAP* GetMessageMap(global::CMessageListPane* pThis)
    {
        return bab();
    }
    internal static unsafe void bah(global::CMessageListPane* pThis, global::CWnd* pOldWnd)
    {
        // The base pane handling in chq runs first, and then chw is applied to the list control
        // embedded at offset 816.
        chq((global::CDockablePane*)pThis, pOldWnd);
        chw((global::CWnd*)((byte*)pThis + 816));
    }
    internal static unsafe void baj(global::CMessageListPane* pThis)
    {
        // The mode at offset 900 toggles between 1 and 0 in baj and between 3 and 0 in bak, so
        // calling baj while the mode is 3 switches it to 1. azn is then called on the embedded
        // list control.
        int* mode = (int*)((byte*)pThis + 900);
        *mode = *mode != 1 ? 1 : 0;
        azn((global::CMessageListCtrl*)((byte*)pThis + 816));
    }
    internal static unsafe void bak(global::CMessageListPane* pThis)
    {
        int* mode = (int*)((byte*)pThis + 900);
        *mode = *mode != 3 ? 3 : 0;
        azn((global::CMessageListCtrl*)((byte*)pThis + 816));
    }

    #endregion
}

#pragma warning restore 1591

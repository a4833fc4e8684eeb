/*
 * Gives MFC pane, toolbar, ribbon, view and dialog objects their behaviour by reading and writing
 * fields at fixed byte offsets from pThis, so each offset is tied to the native object layout and
 * must move with it. The window handle is read at offset 32 of a window object in several places,
 * and some offsets used for window messages are a control's own offset plus 32. Managed objects
 * are reached through GCHandle values kept as ints in native memory and released through the
 * FreeGCHandle overloads. The options pages fill their fields in DoDataExchange first, and their
 * init and click handlers then read those fields to set up dependent controls. The edit and format
 * commands all pass through bcu as named command strings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal partial class Module1
{
	/// <summary>
	/// Switches the int at offset 900 between 2 and 0, then hands the list control embedded at
	/// offset 816 to azn. Any value other than 2 becomes 2, so 0 or 1 both go to 2, and only 2 goes
	/// back to 0.
	/// </summary>
	internal unsafe static void bal(CMessageListPane* pThis)
	{
		int mode;
		if (*(int*)((nint)pThis + 900) != 2)
		{
			mode = 2;
		}
		else
		{
			mode = 0;
		}
		*(int*)((nint)pThis + 900) = mode;
		azn((CMessageListCtrl*)((nint)pThis + 816));
	}

	/// <summary>
	/// Flips the int at offset 904 as a boolean: 0 becomes 1 and any nonzero value becomes 0. The
	/// list control at offset 816 is then passed to azn, as in bal.
	/// </summary>
	internal unsafe static void bam(CMessageListPane* pThis)
	{
		*(int*)((nint)pThis + 904) = (*(int*)((nint)pThis + 904) == 0) ? 1 : 0;
		azn((CMessageListCtrl*)((nint)pThis + 816));
	}

	internal unsafe static int bar(CDockablePane* pThis)
	{
		return 1;
	}

	/// <summary>
	/// Empties both tab-area rectangles, so callers get zero-size areas at the top and bottom.
	/// </summary>
	internal unsafe static void bas(CDockablePane* pThis, CRect* rectTabAreaTop, CRect* rectTabAreaBottom)
	{
		SetRectEmpty((tagRECT*)rectTabAreaTop);
		SetRectEmpty((tagRECT*)rectTabAreaBottom);
	}

	internal unsafe static int bav(CMFCToolBar* pThis)
	{
		return 1;
	}

	internal unsafe static int baw(CMFCToolBar* pThis, CMFCToolBarButton* pButton)
	{
		// Returns the stored int at offset 2680 and ignores pButton, so every button gets the same
		// answer.
		return *(int*)((nint)pThis + 2680);
	}

	internal unsafe static int bax(CMFCToolBar* pThis, uint nID)
	{
		return 0;
	}

	internal unsafe static int bay(CMFCToolBar* pThis)
	{
		return 0;
	}

	internal unsafe static int baz(CMFCToolBar* pThis)
	{
		return 0;
	}

	internal unsafe static int bba(CMFCToolBar* pThis, CMFCToolBarButton* pButton)
	{
		return 0;
	}

	internal unsafe static void bbc(CMFCToolBar* pThis, CDC* pDC)
	{
	}

	internal unsafe static void bbd(CMFCToolBar* pThis)
	{
	}

	internal unsafe static int bbe(CMFCToolBar* pThis, CMFCToolBarButton* pButton, uint nID)
	{
		return 1;
	}

	internal unsafe static int bbf(CMFCToolBar* pThis)
	{
		return 1;
	}

	internal unsafe static int bbg(CMFCToolBar* pThis)
	{
		return *(int*)((nint)pThis + 2652);
	}

	internal unsafe static int bbi(CMFCToolBar* pThis)
	{
		return 1;
	}

	internal unsafe static void bbl(CPane* pThis, tagRECT* rectFirst, tagRECT* rectSecond)
	{
	}

	internal unsafe static int bbm(CMFCBaseToolBar* pThis, CPoint point)
	{
		return 0;
	}

	internal unsafe static void bbn(CPane* pThis)
	{
	}

	/// <summary>
	/// Always reports through bWasDocked that nothing was docked, and returns the same pane it was
	/// given. The out pointer must not be null because it is written without a check.
	/// </summary>
	internal unsafe static CPane* bbo(CPane* pThis, int* bWasDocked)
	{
		*bWasDocked = 0;
		return pThis;
	}

	internal unsafe static int bbp(CPane* pThis)
	{
		return 1;
	}

	internal unsafe static int bbr(CBasePane* pThis)
	{
		return 1;
	}

	internal unsafe static int bbs(CPane* pThis, uint dwAlignment, tagRECT* lpRect, uint dwDockFlags, CBasePane* pRelativeBar, int nRelativeIndex, int bOuterEdge)
	{
		return 0;
	}

	internal unsafe static void bbt(CBasePane* pThis, int bEnable)
	{
	}

	internal unsafe static int bbu(CBasePane* pThis)
	{
		return 0;
	}

	internal unsafe static int bbv(CMFCToolBar* pThis)
	{
		return 0;
	}

	/// <summary>
	/// Masks bit 1 of the int at offset 116, so the result is 2 or 0, not 1 or 0. Callers should
	/// test it for nonzero rather than compare it with 1.
	/// </summary>
	internal unsafe static int bbw(CBasePane* pThis)
	{
		return *(int*)((nint)pThis + 116) & 2;
	}

	internal unsafe static int bbx(CMFCToolBar* pThis)
	{
		// Inverts the int at offset 2640: it returns 1 only when that field is 0.
		return (*(int*)((nint)pThis + 2640) == 0) ? 1 : 0;
	}

	internal unsafe static HICON__* bby(CBasePane* pThis, int bBigIcon)
	{
		// Sends message 127 to the window handle stored at offset 32, passing bBigIcon as wParam.
		// The returned value is cast straight to an icon handle with no check.
		return (HICON__*)SendMessageW(*(int*)((nint)pThis + 32), 127u, (uint)bBigIcon, 0);
	}

	internal unsafe static AFX_DOCK_TYPE bbz(CMFCBaseToolBar* pThis)
	{
		return (AFX_DOCK_TYPE)1;
	}

	internal unsafe static int bca(CPane* pThis)
	{
		return 0;
	}

	internal unsafe static int bcb(CBasePane* pThis)
	{
		return 0;
	}

	internal unsafe static int bcc(CBasePane* pThis)
	{
		return 0;
	}

	internal unsafe static int bcd(CBasePane* pThis, CBasePane* pBar)
	{
		return 0;
	}

	internal unsafe static int bcf(CPane* pThis)
	{
		return 0;
	}

	internal unsafe static int bcg(CMFCToolBar* pThis)
	{
		return *(int*)((nint)pThis + 2660);
	}

	internal unsafe static CObject* CreateMessageView()
	{
		// Allocates 208 bytes and runs bck on them. If bck throws, constructed is still false, so the
		// finally block frees the raw block through ape. A null allocation yields a null result
		// instead of calling bck.
		CMessageView* memory = (CMessageView*)@new(208u);
		bool constructed = false;
		CMessageView* view;
		try
		{
			if (memory != null)
			{
				view = bck(memory);
				constructed = true;
			}
			else
			{
				view = null;
				constructed = true;
			}
		}
		finally
		{
			if (!constructed)
			{
				___CxxCallUnwindDelDtor((delegate*<void*, void>)(&ape), memory);
			}
		}
		return (CObject*)view;
	}

	internal unsafe static CRuntimeClass* bci()
	{
		return cjy();
	}

	internal unsafe static AFX_MSGMAP* GetMessageMap(CMessageView* pThis)
	{
		return bco();
	}

	internal unsafe static void bcp(CMessageView* pThis, CDC* pDC)
	{
	}

	internal unsafe static void bcr(CMessageView* pThis)
	{
		// Passes the view, recast as its CWinFormsView base, to cjo.
		cjo((Microsoft.VisualC.MFC.CWinFormsView*)pThis);
	}

	internal unsafe static void bcs(CMessageView* pThis)
	{
	}

	internal unsafe static void OnEditCut(CMessageView* pThis)
	{
		// Every edit, font and paragraph handler below follows this pattern: it passes one dotted
		// command name to bcu with a null third argument, so any command handling lives behind
		// bcu.
		bcu(pThis, "Edit.Cut", null);
	}

	internal unsafe static void OnEditCopy(CMessageView* pThis)
	{
		bcu(pThis, "Edit.Copy", null);
	}

	internal unsafe static void OnEditPaste(CMessageView* pThis)
	{
		bcu(pThis, "Edit.Paste", null);
	}

	internal unsafe static void OnEditUndo(CMessageView* pThis)
	{
		bcu(pThis, "Edit.Undo", null);
	}

	internal unsafe static void OnEditRedo(CMessageView* pThis)
	{
		bcu(pThis, "Edit.Redo", null);
	}

	internal unsafe static void OnFontEnlarge(CMessageView* pThis)
	{
		bcu(pThis, "Font.Enlarge", null);
	}

	internal unsafe static void OnFontMinish(CMessageView* pThis)
	{
		bcu(pThis, "Font.Minish", null);
	}

	internal unsafe static void OnFontClearFormat(CMessageView* pThis)
	{
		bcu(pThis, "Font.ClearFormat", null);
	}

	internal unsafe static void OnFontBold(CMessageView* pThis)
	{
		bcu(pThis, "Font.Bold", null);
	}

	internal unsafe static void OnFontItalic(CMessageView* pThis)
	{
		bcu(pThis, "Font.Italic", null);
	}

	internal unsafe static void OnFontUnderline(CMessageView* pThis)
	{
		bcu(pThis, "Font.Underline", null);
	}

	internal unsafe static void OnFontStrikethrough(CMessageView* pThis)
	{
		bcu(pThis, "Font.Strikethrough", null);
	}

	internal unsafe static void OnFontSubscript(CMessageView* pThis)
	{
		bcu(pThis, "Font.Subscript", null);
	}

	internal unsafe static void OnFontSuperscript(CMessageView* pThis)
	{
		bcu(pThis, "Font.Superscript", null);
	}

	internal unsafe static void OnParagraphBullets(CMessageView* pThis)
	{
		bcu(pThis, "Paragraph.Bullets", null);
	}

	internal unsafe static void OnParagraphNumbers(CMessageView* pThis)
	{
		bcu(pThis, "Paragraph.Numbers", null);
	}

	internal unsafe static void OnParagraphIndent(CMessageView* pThis)
	{
		bcu(pThis, "Paragraph.Indent", null);
	}

	internal unsafe static void OnEditPlainText(CMessageView* pThis)
	{
		bcu(pThis, "Edit.PlainText", null);
	}

	internal unsafe static void OnEditHtml(CMessageView* pThis)
	{
		bcu(pThis, "Edit.Html", null);
	}

	internal unsafe static void OnParagraphUnindent(CMessageView* pThis)
	{
		bcu(pThis, "Paragraph.Unindent", null);
	}

	internal unsafe static void OnParagraphLeftAlign(CMessageView* pThis)
	{
		bcu(pThis, "Paragraph.LeftAlign", null);
	}

	internal unsafe static void OnParagraphCenterAlign(CMessageView* pThis)
	{
		bcu(pThis, "Paragraph.CenterAlign", null);
	}

	internal unsafe static void OnParagraphRightAlign(CMessageView* pThis)
	{
		bcu(pThis, "Paragraph.RightAlign", null);
	}

	/// <summary>
	/// Sends the Guid stored at offset 192 to bed with 1 for activation or 0 for deactivation,
	/// which turns any nonzero bActivate into exactly 1. The base activation handler cjp runs after
	/// this, with the original arguments.
	/// </summary>
	internal unsafe static void OnActivateView(CMessageView* pThis, int bActivate, CView* pActivateView, CView* pDeactiveView)
	{
		if (bActivate != 0)
		{
			bed(pThis, *(Guid*)((nint)pThis + 192), 1);
		}
		else
		{
			bed(pThis, *(Guid*)((nint)pThis + 192), 0);
		}
		cjp((Microsoft.VisualC.MFC.CWinFormsView*)pThis, bActivate, pActivateView, pDeactiveView);
	}

	/// <summary>
	/// The first int of the struct holds a GCHandle value. The cast throws if the handle's target
	/// is not an IDictionary keyed by uint.
	/// </summary>
	internal unsafe static IDictionary<uint, CustomUIElementInfo> GetElementsById(eb* pThis)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)pThis);
		return (IDictionary<uint, CustomUIElementInfo>)handle.Target;
	}

	internal unsafe static IDictionary<string, CustomUIElementInfo> GetElementsByName(ec* pThis)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)pThis);
		return (IDictionary<string, CustomUIElementInfo>)handle.Target;
	}

	/// <summary>
	/// Frees the handle stored in the first int, then zeroes that slot so the struct no longer
	/// holds the released value.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void FreeGCHandle(ed* pThis)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)pThis);
		handle.Free();
		*(int*)pThis = 0;
	}

	/// <summary>
	/// The handle sits at offset 4. The first call stores a new proxy bound to pNativeTarget, and
	/// later calls return that same proxy even when they pass a different pNativeTarget.
	/// </summary>
	internal unsafe static CMessageView.delegate_proxy_type GetDelegateProxy(msclr.delegate_map.@internal.bk* pThis, CMessageView* pNativeTarget)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)((nint)pThis + 4));
		if (handle.Target == null)
		{
			handle.Target = new CMessageView.delegate_proxy_type(pNativeTarget);
		}
		return (CMessageView.delegate_proxy_type)handle.Target;
	}

	[DebuggerStepThrough]
	internal unsafe static void FreeGCHandle(bn* pThis)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)pThis);
		handle.Free();
		*(int*)pThis = 0;
	}

	/// <summary>
	/// Stores the colour as an int at offset 752, keeping the bits unchanged.
	/// </summary>
	internal unsafe static void SetColor(CMFCRibbonColorButton* pThis, uint color)
	{
		*(int*)((nint)pThis + 752) = (int)color;
	}

	/// <summary>
	/// Reads the helper object through the GCHandle at offset 240 and returns its m_pControl. When
	/// the target or the control is null, AfxThrowInvalidArgException is called instead of
	/// returning.
	/// </summary>
	internal unsafe static Control GetControl(Microsoft.VisualC.MFC.CWinFormsControlSite* pThis)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)((nint)pThis + 240));
		Control result = ((Microsoft.VisualC.MFC.CWinFormsEventsHelper)handle.Target).m_pControl;
		if (handle.Target == null || result == null)
		{
			AfxThrowInvalidArgException();
		}
		return result;
	}

	internal unsafe static void ber(CWnd* pThis)
	{
		bom(pThis);
	}

	internal unsafe static void beu(Microsoft.VisualC.MFC.CWinFormsView* pThis, CDC* pDC)
	{
	}

	[DebuggerStepThrough]
	internal unsafe static void FreeGCHandle(ei* pThis)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)pThis);
		handle.Free();
		*(int*)pThis = 0;
	}

	internal unsafe static void bex(Microsoft.VisualC.MFC.ee* pThis)
	{
		bop((CWnd*)pThis);
	}

	internal unsafe static CRuntimeClass* bez()
	{
		return cpg();
	}

	/// <summary>
	/// Frees the handle used by GetElementsById and clears the slot, so GetElementsById must not be
	/// called on this struct after this.
	/// </summary>
	[DebuggerStepThrough]
	internal unsafe static void FreeGCHandle(eb* pThis)
	{
		GCHandle handle = (GCHandle)new IntPtr(*(int*)pThis);
		handle.Free();
		*(int*)pThis = 0;
	}

	internal unsafe static int bfv(CMFCRibbonBar* pThis, CMFCRibbonButtonsGroup* pGroup)
	{
		return 0;
	}

	internal unsafe static int bfw(CMFCRibbonBar* pThis)
	{
		return 1;
	}

	internal unsafe static void bfx(CPane* pThis, CBasePane* pDockBar, tagRECT* lpRect, AFX_DOCK_METHOD dockMethod)
	{
	}

	internal unsafe static int bfy(CMFCRibbonBar* pThis)
	{
		return 0;
	}

	internal unsafe static int bfz(CMFCRibbonBar* pThis)
	{
		return 0;
	}

	internal unsafe static int bga(CMFCRibbonBar* pThis)
	{
		return *(int*)((nint)pThis + 660);
	}

	internal unsafe static void bgb(CMFCRibbonGallery* pThis, int bSet)
	{
		*(int*)((nint)pThis + 712) = bSet;
	}

	/// <summary>
	/// Large and small image indexes are kept in separate fields: large at offset 224 and small at
	/// offset 220. bhb reads both.
	/// </summary>
	internal unsafe static void SetImageIndex(CMFCRibbonButton* pThis, int nIndex, int bLargeImage)
	{
		if (bLargeImage != 0)
		{
			*(int*)((nint)pThis + 224) = nIndex;
		}
		else
		{
			*(int*)((nint)pThis + 220) = nIndex;
		}
	}

	/// <summary>
	/// Writes the same column count to two fields, at offsets 704 and 684, so both stay in step.
	/// </summary>
	internal unsafe static void SetColumns(CMFCRibbonColorButton* pThis, int nColumns)
	{
		*(int*)((nint)pThis + 704) = nColumns;
		*(int*)((nint)pThis + 684) = nColumns;
	}

	internal unsafe static int GetLogFont(CFont* pThis, tagLOGFONTW* pLogFont)
	{
		// Asks GetObjectW to fill a LOGFONTW from the font handle at offset 4. The size 92 is that
		// structure's byte size: five 4-byte fields plus eight 1-byte fields plus 32 wide
		// characters, which is 20 + 8 + 64. Like GetObjectW, it returns the byte count written, or
		// 0 on failure.
		return GetObjectW(*(int*)((nint)pThis + 4), 92, pLogFont);
	}

	internal unsafe static void delete(void* pointer, void* placement)
	{
	}

	internal unsafe static uint bgj(CMFCRibbonBaseElement* pThis)
	{
		return (uint)(*(int*)((nint)pThis + 72));
	}

	/// <summary>
	/// Transfers nCount uints as raw bytes. When bit 0 of the int at offset 24 of the archive is
	/// clear, it writes through cmm. When that bit is set, it reads through cmn and requires each
	/// chunk to return exactly the requested byte count. A null pElements is allowed only when
	/// nCount is 0, and then the loops are skipped.
	/// </summary>
	internal unsafe static void bgl(CArchive* ar, uint* pElements, int nCount)
	{
		if (nCount != 0 && pElements == null)
		{
			AfxThrowInvalidArgException();
		}
		if ((*(int*)((nint)ar + 24) & 1) == 0)
		{
			uint remaining = (uint)nCount;
			uint* cursor = pElements;
			if ((uint)nCount > 0u)
			{
				do
				{
					uint chunk;
					// The chunk limit 536870911 is the largest count whose byte size, chunk * 4 =
					// 2147483644, still fits in a signed int. That keeps the pointer advance below
					// from overflowing. For example, nCount 3 gives a single 12-byte chunk.
					if (remaining < 536870911)
					{
						chunk = remaining;
					}
					else
					{
						chunk = 536870911u;
					}
					cmm(ar, cursor, chunk * 4);
					remaining -= chunk;
					cursor = (uint*)((int)(chunk * 4) + (nint)cursor);
				}
				while (remaining > 0);
			}
		}
		else
		{
			uint remaining = (uint)nCount;
			uint* cursor = pElements;
			if ((uint)nCount > 0u)
			{
				do
				{
					uint chunk;
					if (remaining < 536870911)
					{
						chunk = remaining;
					}
					else
					{
						chunk = 536870911u;
					}
					uint byteCount = chunk * 4;
					// A short read raises archive exception 3 and stops the transfer. The cursor
					// is not advanced, so the elements read before the failing chunk stay filled
					// and the rest are left as they were.
					if (cmn(ar, cursor, byteCount) != byteCount)
					{
						AfxThrowArchiveException(3, 0);
						return;
					}
					remaining -= chunk;
					cursor = (uint*)((int)(chunk * 4) + (nint)cursor);
				}
				while (remaining > 0);
			}
		}
	}

	/// <summary>
	/// Same chunked transfer as bgl: writes through cmm when bit 0 at archive offset 24 is clear,
	/// reads through cmn when it is set, and throws on a short read.
	/// </summary>
	internal unsafe static void bgq(CArchive* ar, uint* pElements, int nCount)
	{
		if (nCount != 0 && pElements == null)
		{
			AfxThrowInvalidArgException();
		}
		if ((*(int*)((nint)ar + 24) & 1) == 0)
		{
			uint remaining = (uint)nCount;
			uint* cursor = pElements;
			if ((uint)nCount > 0u)
			{
				do
				{
					uint chunk;
					if (remaining < 536870911)
					{
						chunk = remaining;
					}
					else
					{
						chunk = 536870911u;
					}
					cmm(ar, cursor, chunk * 4);
					remaining -= chunk;
					cursor = (uint*)((int)(chunk * 4) + (nint)cursor);
				}
				while (remaining > 0);
			}
		}
		else
		{
			uint remaining = (uint)nCount;
			uint* cursor = pElements;
			if ((uint)nCount > 0u)
			{
				do
				{
					uint chunk;
					if (remaining < 536870911)
					{
						chunk = remaining;
					}
					else
					{
						chunk = 536870911u;
					}
					uint byteCount = chunk * 4;
					if (cmn(ar, cursor, byteCount) != byteCount)
					{
						AfxThrowArchiveException(3, 0);
						return;
					}
					remaining -= chunk;
					cursor = (uint*)((int)(chunk * 4) + (nint)cursor);
				}
				while (remaining > 0);
			}
		}
	}

	internal unsafe static int bgw(CMFCRibbonBaseElement* pThis)
	{
		return *(int*)((nint)pThis + 112);
	}

	internal unsafe static int bgx(CMFCRibbonBaseElement* pThis)
	{
		return *(int*)((nint)pThis + 116);
	}

	internal unsafe static int bgy(CMFCRibbonBaseElement* pThis)
	{
		return *(int*)((nint)pThis + 120);
	}

	internal unsafe static int bgz(CMFCRibbonBaseElement* pThis)
	{
		return *(int*)((nint)pThis + 124);
	}

	internal unsafe static int bha(CMFCRibbonBaseElement* pThis)
	{
		return *(int*)((nint)pThis + 132);
	}

	/// <summary>
	/// Returns 1 when the flag at offset 148 is set. With that flag clear, it returns 1 only when a
	/// large image index exists (offset 224 &gt;= 0) and no small one does (offset 220 &lt; 0).
	/// Example: large 3 and small -1 give 1, but large 3 and small 2 give 0.
	/// </summary>
	internal unsafe static int bhb(CMFCRibbonButton* pThis)
	{
		if (*(int*)((nint)pThis + 148) == 0)
		{
			if (*(int*)((nint)pThis + 224) < 0 || *(int*)((nint)pThis + 220) >= 0)
			{
				return 0;
			}
		}
		return 1;
	}

	internal unsafe static int bhg(CMFCRibbonButton* pThis)
	{
		return (!cnd((ATL.ce*)((nint)pThis + 4))) ? 1 : 0;
	}

	internal unsafe static int bhk(CMFCRibbonBaseElement* pThis)
	{
		return 0;
	}

	internal unsafe static int bhl(CMFCRibbonBaseElement* pThis)
	{
		return 1;
	}

	internal unsafe static void bhn(CMFCRibbonBaseElement* pThis, int value)
	{
	}

	/// <summary>
	/// Returns 0 only when the field at offset 240 is 0 and the count at offset 336 is not
	/// positive. A nonzero value in either field gives 1.
	/// </summary>
	internal unsafe static int bho(CMFCRibbonButton* pThis)
	{
		if (*(int*)((nint)pThis + 240) == 0 && *(int*)((nint)pThis + 336) <= 0)
		{
			return 0;
		}
		else
		{
			return 1;
		}
	}

	internal unsafe static int bhp(CMFCRibbonApplicationButton* pThis)
	{
		return 0;
	}

	internal unsafe static int bhq(CMFCRibbonBaseElement* pThis)
	{
		return 0;
	}

	internal unsafe static uint bhr(CMFCRibbonBaseElement* pThis)
	{
		return (uint)(*(int*)((nint)pThis + 72));
	}

	internal unsafe static int bhs(CMFCRibbonBaseElement* pThis, int* pValue)
	{
		return 0;
	}

	internal unsafe static int bht(CMFCRibbonBaseElement* pThis)
	{
		return 0;
	}

	/// <summary>
	/// Fills the accessibility data through cnn first, then overrides the int at offset 24 with 58
	/// and sets bit 30 (1073741824) in the int at offset 28. This runs after cnn, so these two
	/// values win over whatever cnn wrote.
	/// </summary>
	internal unsafe static int bhv(CMFCRibbonApplicationButton* pThis, CWnd* pParent, CAccessibilityData* data)
	{
		cnn((CMFCRibbonButton*)pThis, pParent, data);
		*(int*)((nint)data + 24) = 58;
		*(int*)((nint)data + 28) = *(int*)((nint)data + 28) | 1073741824;
		return 1;
	}

	internal unsafe static int bhw(CMFCRibbonApplicationButton* pThis, CMFCRibbonCommandsListBox* pListBox, int nIndex)
	{
		return -1;
	}

	internal unsafe static int bhy(CMFCRibbonBaseElement* pThis)
	{
		return 0;
	}

	internal unsafe static void bhz(CMFCRibbonBaseElement* pThis)
	{
	}

	internal unsafe static int bia(CMFCRibbonBaseElement* pThis)
	{
		return 1;
	}

	internal unsafe static uint bib(CMFCRibbonBaseElement* pThis)
	{
		return (uint)(*(int*)((nint)pThis + 72));
	}

	internal unsafe static void bic(CMFCRibbonBaseElement* pThis)
	{
	}

	internal unsafe static int bid(CMFCRibbonBaseElement* pThis, uint nID)
	{
		return 0;
	}

	internal unsafe static void bie(CMFCRibbonBaseElement* pThis, int value)
	{
	}

	internal unsafe static int bif(CMFCRibbonApplicationButton* pThis)
	{
		return 0;
	}

	internal unsafe static void big(CMFCRibbonBaseElement* pThis, CMFCRibbonPanelMenuBar* pMenuBar, CMFCRibbonBaseElement* pElement)
	{
	}

	internal unsafe static int bih(CMFCRibbonBaseElement* pThis)
	{
		return 0;
	}

	internal unsafe static void bii(CMFCRibbonBaseElement* pThis, int value)
	{
	}

	internal unsafe static void bij(CMFCRibbonBaseElement* pThis, int value)
	{
	}

	internal unsafe static void bik(CMFCRibbonBaseElement* pThis, int value)
	{
	}

	internal unsafe static void bil(CMFCRibbonBaseElement* pThis, int value)
	{
	}

	internal unsafe static int bim(CMFCRibbonBaseElement* pThis, uint nID)
	{
		return 0;
	}

	internal unsafe static int bin(CMFCRibbonButton* pThis)
	{
		return 0;
	}

	internal unsafe static int bio(CMFCRibbonApplicationButton* pThis)
	{
		return 1;
	}

	internal unsafe static int biq(CMFCRibbonBaseElement* pThis)
	{
		return *(int*)((nint)pThis + 108);
	}

	internal unsafe static int bis(CMFCRibbonButton* pThis)
	{
		return *(int*)((nint)pThis + 284);
	}

	internal unsafe static int bit(CMFCRibbonApplicationButton* pThis)
	{
		return 0;
	}

	internal unsafe static int biu(CMFCRibbonButton* pThis)
	{
		return 1;
	}

	internal unsafe static int biv(CMFCRibbonButton* pThis)
	{
		return *(int*)((nint)pThis + 180);
	}

	internal unsafe static CRuntimeClass* bix()
	{
		return cpz();
	}

	internal unsafe static int bjd(CMFCRibbonStatusBar* pThis, CMFCRibbonButtonsGroup* pGroup)
	{
		return 1;
	}

	internal unsafe static int bje(CMFCRibbonStatusBar* pThis)
	{
		return 0;
	}

	internal unsafe static int bjf(CNavigationBar* pThis)
	{
		return 1;
	}

	/// <summary>
	/// Passes strName and the value 258 to cbr.
	/// </summary>
	internal unsafe static void bjg(CNavigationBar* pThis, ATL.bx* strName)
	{
		cbr(strName, 258u);
	}

	internal unsafe static AFX_MSGMAP* GetMessageMap(CNavigationBar* pThis)
	{
		return bjj();
	}

	internal unsafe static CRuntimeClass* bjl()
	{
		return cqx();
	}

	internal unsafe static void DoDataExchange(CNewMessageDialog* pThis, CDataExchange* pDX)
	{
		// Binds dialog item 1047 to the control embedded at offset 132. Its window handle later
		// appears at offset 164, which is 132 + 32.
		DDX_Control(pDX, 1047, (CWnd*)((nint)pThis + 132));
	}

	/// <summary>
	/// Passes the pointer stored at offset 40 of the notification to delete, then reports 0 through
	/// pResult. bkf and blg below do the same delete but leave pResult untouched.
	/// </summary>
	internal unsafe static void bjs(CNewMessageDialog* pThis, tagNMHDR* pNMHDR, int* pResult)
	{
		delete(*(int*)((nint)pNMHDR + 40));
		*pResult = 0;
	}

	internal unsafe static void bjt(CNewMessageDialog* pThis)
	{
		// Queries the list control's window, starting from uint.MaxValue, and adds 1 to the
		// result. A -1 result therefore becomes 0, which the next check treats as no item found.
		uint position = (uint)(SendMessageW(*(int*)((nint)pThis + 164), 4108u, uint.MaxValue, 2) + 1);
		// With no item found, the stored Guid at offset 116 is reset to all zeros instead of
		// keeping a stale value.
		if (position == 0)
		{
			*(Guid*)((nint)pThis + 116) = default(Guid);
		}
		else
		{
			SendMessageW(*(int*)((nint)pThis + 164), 4108u, position - 1, 2);
			// position - 1 is the item index. cdo returns that row's data as a Guid pointer, and
			// the Guid is copied into the dialog before cqr runs.
			Guid* private_data = cdo((CListCtrl*)((nint)pThis + 132), (int)(position - 1));
			*(Guid*)((nint)pThis + 116) = *private_data;
		}
		cqr((CDialog*)pThis);
	}

	internal unsafe static int bju(CDialog* pThis, uint nIDTemplate, CWnd* pParentWnd)
	{
		// Narrows nIDTemplate to 16 bits, so IDs above 65535 lose their high bits.
		return bju(pThis, (ushort)nIDTemplate, pParentWnd);
	}

	internal unsafe static int bjv(CListCtrl* pThis, int nItem, uint dwData)
	{
		return cqt(pThis, nItem, 0, 4u, null, 0, 0u, 0u, (int)dwData);
	}

	internal unsafe static int bjw(CListCtrl* pThis, int nItem, char* lpszItem)
	{
		return bjw(pThis, 1u, nItem, lpszItem, 0u, 0u, 0, 0);
	}

	internal unsafe static CRuntimeClass* bjx()
	{
		return crq();
	}

	internal unsafe static void DoDataExchange(COptionsChannelsPage* pThis, CDataExchange* pDX)
	{
		DDX_Control(pDX, 1010, (CWnd*)((nint)pThis + 160));
		DDX_Control(pDX, 1013, (CWnd*)((nint)pThis + 244));
	}

	internal unsafe static void bkf(COptionsChannelsPage* pThis, tagNMHDR* pNMHDR, int* pResult)
	{
		delete(*(int*)((nint)pNMHDR + 40));
	}

	internal unsafe static AFX_MSGMAP* GetMessageMap(COptionsChannelsPage* pThis)
	{
		return bko();
	}

	internal unsafe static CRuntimeClass* bkp()
	{
		return csr();
	}

	/// <summary>
	/// Starts at -1. When bom does not return -1, ~(-1) turns the result into 0, so the method
	/// returns 0 on success and -1 on failure.
	/// </summary>
	internal unsafe static int bkx(COptionsDialog* pThis, tagCREATESTRUCTW* lpCreateStruct)
	{
		int result = -1;
		if (bom((CWnd*)pThis) != -1)
		{
			result = ~result;
		}
		return result;
	}

	internal unsafe static CRuntimeClass* bky()
	{
		return crq();
	}

	internal unsafe static void DoDataExchange(COptionsPluginsPage* pThis, CDataExchange* pDX)
	{
		DDX_Control(pDX, 1010, (CWnd*)((nint)pThis + 160));
		DDX_Control(pDX, 1013, (CWnd*)((nint)pThis + 244));
		DDX_Control(pDX, 1050, (CWnd*)((nint)pThis + 328));
		DDX_Control(pDX, 1049, (CWnd*)((nint)pThis + 412));
	}

	internal unsafe static AFX_MSGMAP* GetMessageMap(COptionsPluginsPage* pThis)
	{
		return blf();
	}

	internal unsafe static void blg(COptionsPluginsPage* pThis, tagNMHDR* pNMHDR, int* pResult)
	{
		delete(*(int*)((nint)pNMHDR + 40));
	}

	internal unsafe static void blr(COptionsPluginsPage* pThis)
	{
	}

	internal unsafe static CRuntimeClass* bls()
	{
		return crq();
	}

	/// <summary>
	/// The DDV checks run right after their DDX_Text calls, so they test the value just exchanged:
	/// the field at 608 must lie in 5..1000 and the field at 616 in 1..999. The fields at 584 and
	/// 600 filled here are the flags that bma, bmd and bme apply to dependent controls.
	/// </summary>
	internal unsafe static void DoDataExchange(COptionsPopularPage* pThis, CDataExchange* pDX)
	{
		DDX_Control(pDX, 1010, (CWnd*)((nint)pThis + 160));
		DDX_Control(pDX, 1011, (CWnd*)((nint)pThis + 244));
		DDX_Control(pDX, 1012, (CWnd*)((nint)pThis + 328));
		DDX_Control(pDX, 1025, (CWnd*)((nint)pThis + 412));
		DDX_Control(pDX, 1026, (CWnd*)((nint)pThis + 496));
		DDX_Check(pDX, 1001, (int*)((nint)pThis + 584));
		DDX_CBIndex(pDX, 1014, (int*)((nint)pThis + 588));
		DDX_CBIndex(pDX, 1015, (int*)((nint)pThis + 592));
		DDX_Text(pDX, 1006, (ATL.bx*)((nint)pThis + 596));
		DDX_Check(pDX, 1002, (int*)((nint)pThis + 600));
		DDX_CBIndex(pDX, 1009, (int*)((nint)pThis + 580));
		DDX_Check(pDX, 1007, (int*)((nint)pThis + 604));
		int* val = (int*)((nint)pThis + 608);
		DDX_Text(pDX, 1003, val);
		DDV_MinMaxInt(pDX, *val, 5, 1000);
		DDX_Check(pDX, 1004, (int*)((nint)pThis + 612));
		int* val2 = (int*)((nint)pThis + 616);
		DDX_Text(pDX, 1045, val2);
		DDV_MinMaxInt(pDX, *val2, 1, 999);
		DDX_Control(pDX, 1005, (CWnd*)((nint)pThis + 620));
		DDX_Control(pDX, 1044, (CWnd*)((nint)pThis + 704));
	}

	internal unsafe static AFX_MSGMAP* GetMessageMap(COptionsPopularPage* pThis)
	{
		return blz();
	}

	internal unsafe static int bma(COptionsPopularPage* pThis)
	{
		// Runs crn first, so the page's controls and data are set up before the offsets below are
		// used.
		crn((CMFCPropertyPage*)pThis);
		// The window handle at offset 652 belongs to the control bound at 620 (620 + 32). It is
		// configured, then paired with the window of item 1003, whose handle is read at offset 32
		// and is null when the item is missing.
		SendMessageW(*(int*)((nint)pThis + 652), 1125u, 0u, 328679);
		HWND__* hwnd;
		CWnd* wnd = csu((CWnd*)pThis, 1003);
		if (wnd == null)
		{
			hwnd = null;
		}
		else
		{
			hwnd = (HWND__*)(*(int*)((nint)wnd + 32));
		}
		bup(SendMessageW(*(int*)((nint)pThis + 652), 1129u, (uint)hwnd, 0));
		// The same setup is applied to the control bound at 704 (handle at 736) and item 1045.
		SendMessageW(*(int*)((nint)pThis + 736), 1125u, 0u, 66535);
		HWND__* hwnd2;
		CWnd* wnd2 = csu((CWnd*)pThis, 1045);
		if (wnd2 == null)
		{
			hwnd2 = null;
		}
		else
		{
			hwnd2 = (HWND__*)(*(int*)((nint)wnd2 + 32));
		}
		bup(SendMessageW(*(int*)((nint)pThis + 736), 1129u, (uint)hwnd2, 0));
		// Items 1025, 1026, 1003 and 1005 follow the flag at offset 584, and items 1027 and 1009
		// follow the flag at offset 600.
		cst(csu((CWnd*)pThis, 1025), *(int*)((nint)pThis + 584));
		cst(csu((CWnd*)pThis, 1026), *(int*)((nint)pThis + 584));
		cst(csu((CWnd*)pThis, 1003), *(int*)((nint)pThis + 584));
		cst(csu((CWnd*)pThis, 1005), *(int*)((nint)pThis + 584));
		cst(csu((CWnd*)pThis, 1027), *(int*)((nint)pThis + 600));
		cst(csu((CWnd*)pThis, 1009), *(int*)((nint)pThis + 600));
		return 1;
	}

	internal unsafe static void bmd(COptionsPopularPage* pThis)
	{
		// css runs before the flag at offset 584 is read, so the four dependent controls see the
		// value as it stands after css.
		css((CWnd*)pThis, 1);
		cst(csu((CWnd*)pThis, 1025), *(int*)((nint)pThis + 584));
		cst(csu((CWnd*)pThis, 1026), *(int*)((nint)pThis + 584));
		cst(csu((CWnd*)pThis, 1003), *(int*)((nint)pThis + 584));
		cst(csu((CWnd*)pThis, 1005), *(int*)((nint)pThis + 584));
	}

	internal unsafe static void bme(COptionsPopularPage* pThis)
	{
		// Same pattern as bmd for the flag at offset 600 and items 1027 and 1009.
		css((CWnd*)pThis, 1);
		cst(csu((CWnd*)pThis, 1027), *(int*)((nint)pThis + 600));
		cst(csu((CWnd*)pThis, 1009), *(int*)((nint)pThis + 600));
	}

	internal unsafe static CRuntimeClass* bmg()
	{
		return cqx();
	}

	internal unsafe static void DoDataExchange(CRenameFolderDialog* pThis, CDataExchange* pDX)
	{
		DDX_Text(pDX, 1048, (ATL.bx*)((nint)pThis + 116));
	}

	internal unsafe static void bmn()
	{
		// Registers bmo to run at process exit through _atexit_m.
		_atexit_m((delegate*<void>)(&bmo));
	}

	internal unsafe static void DoDataExchange(CAboutDlg* pThis, CDataExchange* pDX)
	{
		DDX_Text(pDX, 1042, (ATL.bx*)((nint)pThis + 116));
	}

	internal unsafe static void bnj(CWindowsGuiApp* pThis)
	{
	}

	internal unsafe static void bnk(CWindowsGuiApp* pThis)
	{
	}

	/// <summary>
	/// bnm and bnp both pass through to bnl and differ only in the value: bnm passes 0 and bnp
	/// passes 3.
	/// </summary>
	internal unsafe static void bnm(CWindowsGuiApp* pThis)
	{
		bnl(pThis, 0);
	}

	internal unsafe static AFX_MSGMAP* GetMessageMap(CWindowsGuiApp* pThis)
	{
		return bno();
	}

	internal unsafe static void bnp(CWindowsGuiApp* pThis)
	{
		bnl(pThis, 3);
	}
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

internal partial class Module1
{
	internal unsafe static void bal(CMessageListPane* e)
	{
		// Cycles the word at offset 900 between 2 and 0: a value of 2 becomes 0, and any other
		// value becomes 2. The embedded list control at offset 816 is then passed to azn after the
		// new value is stored.
		nint intPtr = (nint)e + 900;
		int num;
		if (*(int*)((nint)e + 900) != 2)
		{
			num = 2;
		}
		else
		{
			num = 0;
		}
		*(int*)intPtr = num;
		azn((CMessageListCtrl*)((nint)e + 816));
	}

	internal unsafe static void bam(CMessageListPane* e)
	{
		// Flips the flag at offset 904 between 0 and 1, then passes the list control to azn with
		// the new value in place. Any nonzero value counts as set and becomes 0.
		int num = ((*(int*)((nint)e + 904) == 0) ? 1 : 0);
		*(int*)((nint)e + 904) = num;
		azn((CMessageListCtrl*)((nint)e + 816));
	}

	internal unsafe static int bar(CDockablePane* e)
	{
		return 1;
	}

	internal unsafe static void bas(CDockablePane* e, CRect* rectTabAreaTop, CRect* rectTabAreaBottom)
	{
		SetRectEmpty((tagRECT*)rectTabAreaTop);
		SetRectEmpty((tagRECT*)rectTabAreaBottom);
	}

	internal unsafe static int bav(CMFCToolBar* e)
	{
		return 1;
	}

	internal unsafe static int baw(CMFCToolBar* e, CMFCToolBarButton* pButton)
	{
		return *(int*)((nint)e + 2680);
	}

	internal unsafe static int bax(CMFCToolBar* e, uint nID)
	{
		return 0;
	}

	internal unsafe static int bay(CMFCToolBar* e)
	{
		return 0;
	}

	internal unsafe static int baz(CMFCToolBar* e)
	{
		return 0;
	}

	internal unsafe static int bba(CMFCToolBar* e, CMFCToolBarButton* pButton)
	{
		return 0;
	}

	internal unsafe static void bbc(CMFCToolBar* e, CDC* pDC)
	{
	}

	internal unsafe static void bbd(CMFCToolBar* e)
	{
	}

	internal unsafe static int bbe(CMFCToolBar* e, CMFCToolBarButton* pButton, uint nID)
	{
		return 1;
	}

	internal unsafe static int bbf(CMFCToolBar* e)
	{
		return 1;
	}

	internal unsafe static int bbg(CMFCToolBar* e)
	{
		return *(int*)((nint)e + 2652);
	}

	internal unsafe static int bbi(CMFCToolBar* e)
	{
		return 1;
	}

	internal unsafe static void bbl(CPane* e, tagRECT* rectFirst, tagRECT* rectSecond)
	{
	}

	internal unsafe static int bbm(CMFCBaseToolBar* e, CPoint point)
	{
		return 0;
	}

	internal unsafe static void bbn(CPane* e)
	{
	}

	internal unsafe static CPane* bbo(CPane* e, int* bWasDocked)
	{
		*bWasDocked = 0;
		return e;
	}

	internal unsafe static int bbp(CPane* e)
	{
		return 1;
	}

	internal unsafe static int bbr(CBasePane* e)
	{
		return 1;
	}

	internal unsafe static int bbs(CPane* e, uint dwAlignment, tagRECT* lpRect, uint dwDockFlags, CBasePane* pRelativeBar, int nRelativeIndex, int bOuterEdge)
	{
		return 0;
	}

	internal unsafe static void bbt(CBasePane* e, int bEnable)
	{
	}

	internal unsafe static int bbu(CBasePane* e)
	{
		return 0;
	}

	internal unsafe static int bbv(CMFCToolBar* e)
	{
		return 0;
	}

	internal unsafe static int bbw(CBasePane* e)
	{
		return *(int*)((nint)e + 116) & 2;
	}

	internal unsafe static int bbx(CMFCToolBar* e)
	{
		return (*(int*)((nint)e + 2640) == 0) ? 1 : 0;
	}

	internal unsafe static HICON__* bby(CBasePane* e, int bBigIcon)
	{
		return (HICON__*)SendMessageW(*(int*)((nint)e + 32), 127u, (uint)bBigIcon, 0);
	}

	internal unsafe static AFX_DOCK_TYPE bbz(CMFCBaseToolBar* e)
	{
		return (AFX_DOCK_TYPE)1;
	}

	internal unsafe static int bca(CPane* e)
	{
		return 0;
	}

	internal unsafe static int bcb(CBasePane* e)
	{
		return 0;
	}

	internal unsafe static int bcc(CBasePane* e)
	{
		return 0;
	}

	internal unsafe static int bcd(CBasePane* e, CBasePane* pBar)
	{
		return 0;
	}

	internal unsafe static int bcf(CPane* e)
	{
		return 0;
	}

	internal unsafe static int bcg(CMFCToolBar* e)
	{
		return *(int*)((nint)e + 2660);
	}

	internal unsafe static CObject* bch()
	{
		// Allocates 208 bytes and runs bck on them. If bck throws, flag is still false, so the
		// finally block frees the raw block through ape. A null allocation yields a null result
		// instead of calling bck.
		CMessageView* ptr = (CMessageView*)@new(208u);
		bool flag = default(bool);
		CMessageView* result = default(CMessageView*);
		try
		{
			if (ptr != null)
			{
				result = bck(ptr);
				flag = true;
			}
			else
			{
				result = null;
				flag = true;
			}
		}
		finally
		{
			if (!flag)
			{
				___CxxCallUnwindDelDtor((delegate*<void*, void>)(&ape), ptr);
			}
		}
		return (CObject*)result;
	}

	internal unsafe static CRuntimeClass* bci()
	{
		return cjy();
	}

	internal unsafe static AFX_MSGMAP* bcn(CMessageView* e)
	{
		return bco();
	}

	internal unsafe static void bcp(CMessageView* e, CDC* pDC)
	{
	}

	internal unsafe static void bcr(CMessageView* e)
	{
		cjo((Microsoft.VisualC.MFC.CWinFormsView*)e);
	}

	internal unsafe static void bcs(CMessageView* e)
	{
	}

	internal unsafe static void bcv(CMessageView* e)
	{
		bcu(e, "Edit.Cut", null);
	}

	internal unsafe static void bcw(CMessageView* e)
	{
		bcu(e, "Edit.Copy", null);
	}

	internal unsafe static void bcx(CMessageView* e)
	{
		bcu(e, "Edit.Paste", null);
	}

	internal unsafe static void bcy(CMessageView* e)
	{
		bcu(e, "Edit.Undo", null);
	}

	internal unsafe static void bcz(CMessageView* e)
	{
		bcu(e, "Edit.Redo", null);
	}

	internal unsafe static void bdc(CMessageView* e)
	{
		bcu(e, "Font.Enlarge", null);
	}

	internal unsafe static void bdd(CMessageView* e)
	{
		bcu(e, "Font.Minish", null);
	}

	internal unsafe static void bde(CMessageView* e)
	{
		bcu(e, "Font.ClearFormat", null);
	}

	internal unsafe static void bdf(CMessageView* e)
	{
		bcu(e, "Font.Bold", null);
	}

	internal unsafe static void bdg(CMessageView* e)
	{
		bcu(e, "Font.Italic", null);
	}

	internal unsafe static void bdh(CMessageView* e)
	{
		bcu(e, "Font.Underline", null);
	}

	internal unsafe static void bdi(CMessageView* e)
	{
		bcu(e, "Font.Strikethrough", null);
	}

	internal unsafe static void bdj(CMessageView* e)
	{
		bcu(e, "Font.Subscript", null);
	}

	internal unsafe static void bdk(CMessageView* e)
	{
		bcu(e, "Font.Superscript", null);
	}

	internal unsafe static void bdn(CMessageView* e)
	{
		bcu(e, "Paragraph.Bullets", null);
	}

	internal unsafe static void bdo(CMessageView* e)
	{
		bcu(e, "Paragraph.Numbers", null);
	}

	internal unsafe static void bdp(CMessageView* e)
	{
		bcu(e, "Paragraph.Indent", null);
	}

	internal unsafe static void bdq(CMessageView* e)
	{
		bcu(e, "Edit.PlainText", null);
	}

	internal unsafe static void bdr(CMessageView* e)
	{
		bcu(e, "Edit.Html", null);
	}

	internal unsafe static void bds(CMessageView* e)
	{
		bcu(e, "Paragraph.Unindent", null);
	}

	internal unsafe static void bdt(CMessageView* e)
	{
		bcu(e, "Paragraph.LeftAlign", null);
	}

	internal unsafe static void bdu(CMessageView* e)
	{
		bcu(e, "Paragraph.CenterAlign", null);
	}

	internal unsafe static void bdv(CMessageView* e)
	{
		bcu(e, "Paragraph.RightAlign", null);
	}

	internal unsafe static void bee(CMessageView* e, int bActivate, CView* pActivateView, CView* pDeactiveView)
	{
		if (bActivate != 0)
		{
			// The Guid at offset 192 goes to bed with 1 on activation and 0 on deactivation. This
			// happens before the base view activation handler cjp runs.
			bed(e, *(Guid*)((nint)e + 192), 1);
		}
		else
		{
			bed(e, *(Guid*)((nint)e + 192), 0);
		}
		cjp((Microsoft.VisualC.MFC.CWinFormsView*)e, bActivate, pActivateView, pDeactiveView);
	}

	/// <summary>
	/// The first int of the structure is a GCHandle value whose target is cast to the dictionary. A
	/// handle that has already been freed and zeroed by the matching release routine cannot be read
	/// here.
	/// </summary>
	internal unsafe static IDictionary<uint, CustomUIElementInfo> bei(eb* e)
	{
		IntPtr intPtr = new IntPtr(*(int*)e);
		GCHandle gCHandle = (GCHandle)intPtr;
		return (IDictionary<uint, CustomUIElementInfo>)gCHandle.Target;
	}

	internal unsafe static IDictionary<string, CustomUIElementInfo> bej(ec* e)
	{
		IntPtr intPtr = new IntPtr(*(int*)e);
		GCHandle gCHandle = (GCHandle)intPtr;
		return (IDictionary<string, CustomUIElementInfo>)gCHandle.Target;
	}

	[DebuggerStepThrough]
	internal unsafe static void bek(ed* e)
	{
		// Frees the GCHandle and zeroes the stored value. Calling this routine twice therefore
		// does not free the same handle a second time.
		IntPtr intPtr = new IntPtr(*(int*)e);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(int*)e = 0;
	}

	internal unsafe static CMessageView.delegate_proxy_type bem(msclr.delegate_map.@internal.bk* e, CMessageView* pNativeTarget)
	{
		// Creates the proxy for pNativeTarget lazily, only when the handle target is still null.
		// Later calls return the same proxy even when a different native target is passed.
		IntPtr intPtr = new IntPtr(*(int*)((nint)e + 4));
		GCHandle gCHandle = (GCHandle)intPtr;
		if (gCHandle.Target == null)
		{
			CMessageView.delegate_proxy_type value = new CMessageView.delegate_proxy_type(pNativeTarget);
			IntPtr intPtr2 = new IntPtr(*(int*)((nint)e + 4));
			GCHandle gCHandle2 = (GCHandle)intPtr2;
			gCHandle2.Target = value;
		}
		IntPtr intPtr3 = new IntPtr(*(int*)((nint)e + 4));
		GCHandle gCHandle3 = (GCHandle)intPtr3;
		return (CMessageView.delegate_proxy_type)gCHandle3.Target;
	}

	[DebuggerStepThrough]
	internal unsafe static void beo(bn* e)
	{
		IntPtr intPtr = new IntPtr(*(int*)e);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(int*)e = 0;
	}

	internal unsafe static void bep(CMFCRibbonColorButton* e, uint color)
	{
		*(int*)((nint)e + 752) = (int)color;
	}

	internal unsafe static Control beq(Microsoft.VisualC.MFC.CWinFormsControlSite* e)
	{
		Control result = default(Control);
		IntPtr intPtr = new IntPtr(*(int*)((nint)e + 240));
		GCHandle gCHandle = (GCHandle)intPtr;
		result = ((Microsoft.VisualC.MFC.CWinFormsEventsHelper)gCHandle.Target).m_pControl;
		IntPtr intPtr2 = new IntPtr(*(int*)((nint)e + 240));
		GCHandle gCHandle2 = (GCHandle)intPtr2;
		// Throws an invalid-argument exception when either the events helper or its control is
		// null. Callers therefore never receive a null Control.
		if (gCHandle2.Target == null || result == null)
		{
			AfxThrowInvalidArgException();
		}
		return result;
	}

	internal unsafe static void ber(CWnd* e)
	{
		bom(e);
	}

	internal unsafe static void beu(Microsoft.VisualC.MFC.CWinFormsView* e, CDC* pDC)
	{
	}

	[DebuggerStepThrough]
	internal unsafe static void bev(ei* e)
	{
		IntPtr intPtr = new IntPtr(*(int*)e);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(int*)e = 0;
	}

	internal unsafe static void bex(Microsoft.VisualC.MFC.ee* e)
	{
		bop((CWnd*)e);
	}

	internal unsafe static CRuntimeClass* bez()
	{
		return cpg();
	}

	[DebuggerStepThrough]
	internal unsafe static void bfu(eb* e)
	{
		IntPtr intPtr = new IntPtr(*(int*)e);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(int*)e = 0;
	}

	internal unsafe static int bfv(CMFCRibbonBar* e, CMFCRibbonButtonsGroup* pGroup)
	{
		return 0;
	}

	internal unsafe static int bfw(CMFCRibbonBar* e)
	{
		return 1;
	}

	internal unsafe static void bfx(CPane* e, CBasePane* pDockBar, tagRECT* lpRect, AFX_DOCK_METHOD dockMethod)
	{
	}

	internal unsafe static int bfy(CMFCRibbonBar* e)
	{
		return 0;
	}

	internal unsafe static int bfz(CMFCRibbonBar* e)
	{
		return 0;
	}

	internal unsafe static int bga(CMFCRibbonBar* e)
	{
		return *(int*)((nint)e + 660);
	}

	internal unsafe static void bgb(CMFCRibbonGallery* e, int bSet)
	{
		*(int*)((nint)e + 712) = bSet;
	}

	internal unsafe static void bgc(CMFCRibbonButton* e, int nIndex, int bLargeImage)
	{
		// Large and small image indexes are kept apart: the large index goes to offset 224 and the
		// small one to offset 220.
		if (bLargeImage != 0)
		{
			*(int*)((nint)e + 224) = nIndex;
		}
		else
		{
			*(int*)((nint)e + 220) = nIndex;
		}
	}

	internal unsafe static void bgd(CMFCRibbonColorButton* e, int nColumns)
	{
		*(int*)((nint)e + 704) = nColumns;
		*(int*)((nint)e + 684) = nColumns;
	}

	internal unsafe static int bge(CFont* e, tagLOGFONTW* pLogFont)
	{
		// Fills at most 92 bytes of the LOGFONTW through GetObjectW, using the font handle held at
		// offset 4.
		return GetObjectW(*(int*)((nint)e + 4), 92, pLogFont);
	}

	internal unsafe static void delete(void* pointer, void* placement)
	{
	}

	internal unsafe static uint bgj(CMFCRibbonBaseElement* e)
	{
		return (uint)(*(int*)((nint)e + 72));
	}

	/// <summary>
	/// Serializes nCount 32-bit values through the archive. Bit 0 of the archive mode word selects
	/// the direction: clear means store with cmm, set means load with cmn. A nonzero count with a
	/// null buffer throws before any transfer. A count of zero does nothing in either direction.
	/// </summary>
	internal unsafe static void bgl(CArchive* ar, uint* pElements, int nCount)
	{
		if (nCount != 0 && pElements == null)
		{
			AfxThrowInvalidArgException();
		}
		if ((*(int*)((nint)ar + 24) & 1) == 0)
		{
			uint num = (uint)nCount;
			uint* ptr = pElements;
			if ((uint)nCount > 0u)
			{
				do
				{
					uint num2;
					// Each pass moves at most 536870911 elements. Times 4 bytes that is
					// 2147483644, so the byte count handed to cmm stays within a signed 32-bit
					// range. For example, 600000000 elements go out as one chunk of 536870911
					// elements, then a second chunk of 63129089 elements.
					if (num < 536870911)
					{
						num2 = num;
					}
					else
					{
						num2 = 536870911u;
					}
					cmm(ar, ptr, num2 * 4);
					num -= num2;
					ptr = (uint*)((int)(num2 * 4) + (nint)ptr);
				}
				while (num > 0);
			}
		}
		else
		{
			uint num3 = (uint)nCount;
			uint* ptr2 = pElements;
			if ((uint)nCount > 0u)
			{
				do
				{
					uint num4;
					if (num3 < 536870911)
					{
						num4 = num3;
					}
					else
					{
						num4 = 536870911u;
					}
					uint num5 = num4 * 4;
					// A short read means the archive ended before all elements arrived. It raises
					// an archive exception with code 3 and stops the copy, so elements after that
					// point are left unwritten.
					if (cmn(ar, ptr2, num5) != num5)
					{
						AfxThrowArchiveException(3, 0);
						return;
					}
					num3 -= num4;
					ptr2 = (uint*)((int)(num4 * 4) + (nint)ptr2);
				}
				while (num3 > 0);
			}
		}
	}

	/// <summary>
	/// Same chunked store and load as bgl, with the same chunk limit, null check and short-read
	/// exception.
	/// </summary>
	internal unsafe static void bgq(CArchive* ar, uint* pElements, int nCount)
	{
		if (nCount != 0 && pElements == null)
		{
			AfxThrowInvalidArgException();
		}
		if ((*(int*)((nint)ar + 24) & 1) == 0)
		{
			uint num = (uint)nCount;
			uint* ptr = pElements;
			if ((uint)nCount > 0u)
			{
				do
				{
					uint num2;
					if (num < 536870911)
					{
						num2 = num;
					}
					else
					{
						num2 = 536870911u;
					}
					cmm(ar, ptr, num2 * 4);
					num -= num2;
					ptr = (uint*)((int)(num2 * 4) + (nint)ptr);
				}
				while (num > 0);
			}
		}
		else
		{
			uint num3 = (uint)nCount;
			uint* ptr2 = pElements;
			if ((uint)nCount > 0u)
			{
				do
				{
					uint num4;
					if (num3 < 536870911)
					{
						num4 = num3;
					}
					else
					{
						num4 = 536870911u;
					}
					uint num5 = num4 * 4;
					if (cmn(ar, ptr2, num5) != num5)
					{
						AfxThrowArchiveException(3, 0);
						return;
					}
					num3 -= num4;
					ptr2 = (uint*)((int)(num4 * 4) + (nint)ptr2);
				}
				while (num3 > 0);
			}
		}
	}

	internal unsafe static int bgw(CMFCRibbonBaseElement* e)
	{
		return *(int*)((nint)e + 112);
	}

	internal unsafe static int bgx(CMFCRibbonBaseElement* e)
	{
		return *(int*)((nint)e + 116);
	}

	internal unsafe static int bgy(CMFCRibbonBaseElement* e)
	{
		return *(int*)((nint)e + 120);
	}

	internal unsafe static int bgz(CMFCRibbonBaseElement* e)
	{
		return *(int*)((nint)e + 124);
	}

	internal unsafe static int bha(CMFCRibbonBaseElement* e)
	{
		return *(int*)((nint)e + 132);
	}

	internal unsafe static int bhb(CMFCRibbonButton* e)
	{
		int result = default(int);
		// Returns 0 only when the flag at offset 148 is clear and either the large index is
		// negative or the small index is set. In every other case it returns 1.
		if (*(int*)((nint)e + 148) == 0)
		{
			if (*(int*)((nint)e + 224) < 0 || *(int*)((nint)e + 220) >= 0)
			{
				result = 0;
				return result;
			}
		}
		result = 1;
		return result;
	}

	internal unsafe static int bhg(CMFCRibbonButton* e)
	{
		return (!cnd((ATL.ce*)((nint)e + 4))) ? 1 : 0;
	}

	internal unsafe static int bhk(CMFCRibbonBaseElement* e)
	{
		return 0;
	}

	internal unsafe static int bhl(CMFCRibbonBaseElement* e)
	{
		return 1;
	}

	internal unsafe static void bhn(CMFCRibbonBaseElement* e, int value)
	{
	}

	internal unsafe static int bho(CMFCRibbonButton* e)
	{
		int result = default(int);
		// Returns 1 when the field at offset 240 is nonzero or the count at offset 336 is
		// positive.
		if (*(int*)((nint)e + 240) == 0 && *(int*)((nint)e + 336) <= 0)
		{
			result = 0;
		}
		else
		{
			result = 1;
		}
		return result;
	}

	internal unsafe static int bhp(CMFCRibbonApplicationButton* e)
	{
		return 0;
	}

	internal unsafe static int bhq(CMFCRibbonBaseElement* e)
	{
		return 0;
	}

	internal unsafe static uint bhr(CMFCRibbonBaseElement* e)
	{
		return (uint)(*(int*)((nint)e + 72));
	}

	internal unsafe static int bhs(CMFCRibbonBaseElement* e, int* pValue)
	{
		return 0;
	}

	internal unsafe static int bht(CMFCRibbonBaseElement* e)
	{
		return 0;
	}

	internal unsafe static int bhv(CMFCRibbonApplicationButton* e, CWnd* pParent, CAccessibilityData* data)
	{
		// The base button accessibility data is filled first. The role field at offset 24 and the
		// extra state bit at offset 28 then overwrite what the base call set.
		cnn((CMFCRibbonButton*)e, pParent, data);
		*(int*)((nint)data + 24) = 58;
		*(int*)((nint)data + 28) = *(int*)((nint)data + 28) | 1073741824;
		return 1;
	}

	internal unsafe static int bhw(CMFCRibbonApplicationButton* e, CMFCRibbonCommandsListBox* pListBox, int nIndex)
	{
		return -1;
	}

	internal unsafe static int bhy(CMFCRibbonBaseElement* e)
	{
		return 0;
	}

	internal unsafe static void bhz(CMFCRibbonBaseElement* e)
	{
	}

	internal unsafe static int bia(CMFCRibbonBaseElement* e)
	{
		return 1;
	}

	internal unsafe static uint bib(CMFCRibbonBaseElement* e)
	{
		return (uint)(*(int*)((nint)e + 72));
	}

	internal unsafe static void bic(CMFCRibbonBaseElement* e)
	{
	}

	internal unsafe static int bid(CMFCRibbonBaseElement* e, uint nID)
	{
		return 0;
	}

	internal unsafe static void bie(CMFCRibbonBaseElement* e, int value)
	{
	}

	internal unsafe static int bif(CMFCRibbonApplicationButton* e)
	{
		return 0;
	}

	internal unsafe static void big(CMFCRibbonBaseElement* e, CMFCRibbonPanelMenuBar* pMenuBar, CMFCRibbonBaseElement* pElement)
	{
	}

	internal unsafe static int bih(CMFCRibbonBaseElement* e)
	{
		return 0;
	}

	internal unsafe static void bii(CMFCRibbonBaseElement* e, int value)
	{
	}

	internal unsafe static void bij(CMFCRibbonBaseElement* e, int value)
	{
	}

	internal unsafe static void bik(CMFCRibbonBaseElement* e, int value)
	{
	}

	internal unsafe static void bil(CMFCRibbonBaseElement* e, int value)
	{
	}

	internal unsafe static int bim(CMFCRibbonBaseElement* e, uint nID)
	{
		return 0;
	}

	internal unsafe static int bin(CMFCRibbonButton* e)
	{
		return 0;
	}

	internal unsafe static int bio(CMFCRibbonApplicationButton* e)
	{
		return 1;
	}

	internal unsafe static int biq(CMFCRibbonBaseElement* e)
	{
		return *(int*)((nint)e + 108);
	}

	internal unsafe static int bis(CMFCRibbonButton* e)
	{
		return *(int*)((nint)e + 284);
	}

	internal unsafe static int bit(CMFCRibbonApplicationButton* e)
	{
		return 0;
	}

	internal unsafe static int biu(CMFCRibbonButton* e)
	{
		return 1;
	}

	internal unsafe static int biv(CMFCRibbonButton* e)
	{
		return *(int*)((nint)e + 180);
	}

	internal unsafe static CRuntimeClass* bix()
	{
		return cpz();
	}

	internal unsafe static int bjd(CMFCRibbonStatusBar* e, CMFCRibbonButtonsGroup* pGroup)
	{
		return 1;
	}

	internal unsafe static int bje(CMFCRibbonStatusBar* e)
	{
		return 0;
	}

	internal unsafe static int bjf(CNavigationBar* e)
	{
		return 1;
	}

	internal unsafe static void bjg(CNavigationBar* e, ATL.bx* strName)
	{
		cbr(strName, 258u);
	}

	internal unsafe static AFX_MSGMAP* bji(CNavigationBar* e)
	{
		return bjj();
	}

	internal unsafe static CRuntimeClass* bjl()
	{
		return cqx();
	}

	internal unsafe static void bjp(CNewMessageDialog* e, CDataExchange* pDX)
	{
		DDX_Control(pDX, 1047, (CWnd*)((nint)e + 132));
	}

	internal unsafe static void bjs(CNewMessageDialog* e, tagNMHDR* pNMHDR, int* pResult)
	{
		// Frees the item data pointer carried at offset 40 of the notification and reports 0 as
		// the result.
		delete(*(int*)((nint)pNMHDR + 40));
		*pResult = 0;
	}

	internal unsafe static void bjt(CNewMessageDialog* e)
	{
		// Message 4108 with a start of uint.MaxValue and flag 2 searches from the beginning for
		// the first selected item. Adding 1 turns the "none found" result of -1 into 0.
		uint num = (uint)(SendMessageW(*(int*)((nint)e + 164), 4108u, uint.MaxValue, 2) + 1);
		if ((uint)(int)num == 0)
		{
			*(Guid*)((nint)e + 116) = default(Guid);
		}
		else
		{
			SendMessageW(*(int*)((nint)e + 164), 4108u, num - 1, 2);
			Guid* private_data = cdo((CListCtrl*)((nint)e + 132), (int)(num - 1));
			*(Guid*)((nint)e + 116) = *private_data;
		}
		cqr((CDialog*)e);
	}

	internal unsafe static int bju(CDialog* e, uint nIDTemplate, CWnd* pParentWnd)
	{
		return bju(e, (ushort)nIDTemplate, pParentWnd);
	}

	internal unsafe static int bjv(CListCtrl* e, int nItem, uint dwData)
	{
		return cqt(e, nItem, 0, 4u, null, 0, 0u, 0u, (int)dwData);
	}

	internal unsafe static int bjw(CListCtrl* e, int nItem, char* lpszItem)
	{
		return bjw(e, 1u, nItem, lpszItem, 0u, 0u, 0, 0);
	}

	internal unsafe static CRuntimeClass* bjx()
	{
		return crq();
	}

	internal unsafe static void bkc(COptionsChannelsPage* e, CDataExchange* pDX)
	{
		DDX_Control(pDX, 1010, (CWnd*)((nint)e + 160));
		DDX_Control(pDX, 1013, (CWnd*)((nint)e + 244));
	}

	internal unsafe static void bkf(COptionsChannelsPage* e, tagNMHDR* pNMHDR, int* pResult)
	{
		delete(*(int*)((nint)pNMHDR + 40));
	}

	internal unsafe static AFX_MSGMAP* bkn(COptionsChannelsPage* e)
	{
		return bko();
	}

	internal unsafe static CRuntimeClass* bkp()
	{
		return csr();
	}

	internal unsafe static int bkx(COptionsDialog* e, tagCREATESTRUCTW* lpCreateStruct)
	{
		// Returns 0 when bom succeeds, because ~(-1) is 0. When bom returns -1 it returns -1.
		int num = -1;
		if (bom((CWnd*)e) != -1)
		{
			num = ~num;
		}
		return num;
	}

	internal unsafe static CRuntimeClass* bky()
	{
		return crq();
	}

	internal unsafe static void bld(COptionsPluginsPage* e, CDataExchange* pDX)
	{
		DDX_Control(pDX, 1010, (CWnd*)((nint)e + 160));
		DDX_Control(pDX, 1013, (CWnd*)((nint)e + 244));
		DDX_Control(pDX, 1050, (CWnd*)((nint)e + 328));
		DDX_Control(pDX, 1049, (CWnd*)((nint)e + 412));
	}

	internal unsafe static AFX_MSGMAP* ble(COptionsPluginsPage* e)
	{
		return blf();
	}

	internal unsafe static void blg(COptionsPluginsPage* e, tagNMHDR* pNMHDR, int* pResult)
	{
		delete(*(int*)((nint)pNMHDR + 40));
	}

	internal unsafe static void blr(COptionsPluginsPage* e)
	{
	}

	internal unsafe static CRuntimeClass* bls()
	{
		return crq();
	}

	internal unsafe static void blx(COptionsPopularPage* e, CDataExchange* pDX)
	{
		DDX_Control(pDX, 1010, (CWnd*)((nint)e + 160));
		DDX_Control(pDX, 1011, (CWnd*)((nint)e + 244));
		DDX_Control(pDX, 1012, (CWnd*)((nint)e + 328));
		DDX_Control(pDX, 1025, (CWnd*)((nint)e + 412));
		DDX_Control(pDX, 1026, (CWnd*)((nint)e + 496));
		DDX_Check(pDX, 1001, (int*)((nint)e + 584));
		DDX_CBIndex(pDX, 1014, (int*)((nint)e + 588));
		DDX_CBIndex(pDX, 1015, (int*)((nint)e + 592));
		DDX_Text(pDX, 1006, (ATL.bx*)((nint)e + 596));
		DDX_Check(pDX, 1002, (int*)((nint)e + 600));
		DDX_CBIndex(pDX, 1009, (int*)((nint)e + 580));
		DDX_Check(pDX, 1007, (int*)((nint)e + 604));
		int* val = (int*)((nint)e + 608);
		DDX_Text(pDX, 1003, val);
		// Rejects values outside the range 5 to 1000 for the field bound to control 1003.
		DDV_MinMaxInt(pDX, *val, 5, 1000);
		DDX_Check(pDX, 1004, (int*)((nint)e + 612));
		int* val2 = (int*)((nint)e + 616);
		DDX_Text(pDX, 1045, val2);
		// Rejects values outside the range 1 to 999 for the field bound to control 1045.
		DDV_MinMaxInt(pDX, *val2, 1, 999);
		DDX_Control(pDX, 1005, (CWnd*)((nint)e + 620));
		DDX_Control(pDX, 1044, (CWnd*)((nint)e + 704));
	}

	internal unsafe static AFX_MSGMAP* bly(COptionsPopularPage* e)
	{
		return blz();
	}

	internal unsafe static int bma(COptionsPopularPage* e)
	{
		crn((CMFCPropertyPage*)e);
		// Message 1125 sets the range of the control at offset 652, and message 1129 then attaches
		// control 1003 to it. If control 1003 is missing, a null window handle is passed.
		SendMessageW(*(int*)((nint)e + 652), 1125u, 0u, 328679);
		HWND__* value;
		CWnd* obj = csu((CWnd*)e, 1003);
		if (obj == null)
		{
			value = null;
		}
		else
		{
			value = (HWND__*)(*(int*)((nint)obj + 32));
		}
		bup(SendMessageW(*(int*)((nint)e + 652), 1129u, (uint)value, 0));
		// The same setup is done for the second control at offset 736, using control 1045.
		SendMessageW(*(int*)((nint)e + 736), 1125u, 0u, 66535);
		HWND__* value2;
		CWnd* obj2 = csu((CWnd*)e, 1045);
		if (obj2 == null)
		{
			value2 = null;
		}
		else
		{
			value2 = (HWND__*)(*(int*)((nint)obj2 + 32));
		}
		bup(SendMessageW(*(int*)((nint)e + 736), 1129u, (uint)value2, 0));
		// The enabled state of the dependent controls follows the check box values: offset 584
		// governs controls 1025, 1026, 1003 and 1005, and offset 600 governs controls 1027 and
		// 1009.
		cst(csu((CWnd*)e, 1025), *(int*)((nint)e + 584));
		cst(csu((CWnd*)e, 1026), *(int*)((nint)e + 584));
		cst(csu((CWnd*)e, 1003), *(int*)((nint)e + 584));
		cst(csu((CWnd*)e, 1005), *(int*)((nint)e + 584));
		cst(csu((CWnd*)e, 1027), *(int*)((nint)e + 600));
		cst(csu((CWnd*)e, 1009), *(int*)((nint)e + 600));
		return 1;
	}

	internal unsafe static void bmd(COptionsPopularPage* e)
	{
		// Passing 1 to css updates the check box values before they are read below. Without it,
		// the stale values would drive which controls are enabled.
		css((CWnd*)e, 1);
		cst(csu((CWnd*)e, 1025), *(int*)((nint)e + 584));
		cst(csu((CWnd*)e, 1026), *(int*)((nint)e + 584));
		cst(csu((CWnd*)e, 1003), *(int*)((nint)e + 584));
		cst(csu((CWnd*)e, 1005), *(int*)((nint)e + 584));
	}

	internal unsafe static void bme(COptionsPopularPage* e)
	{
		// Same refresh-then-enable order as bmd, applied to the controls governed by the flag at
		// offset 600.
		css((CWnd*)e, 1);
		cst(csu((CWnd*)e, 1027), *(int*)((nint)e + 600));
		cst(csu((CWnd*)e, 1009), *(int*)((nint)e + 600));
	}

	internal unsafe static CRuntimeClass* bmg()
	{
		return cqx();
	}

	internal unsafe static void bmk(CRenameFolderDialog* e, CDataExchange* pDX)
	{
		DDX_Text(pDX, 1048, (ATL.bx*)((nint)e + 116));
	}

	internal unsafe static void bmn()
	{
		_atexit_m((delegate*<void>)(&bmo));
	}

	internal unsafe static void bnf(CAboutDlg* e, CDataExchange* pDX)
	{
		DDX_Text(pDX, 1042, (ATL.bx*)((nint)e + 116));
	}

	internal unsafe static void bnj(CWindowsGuiApp* e)
	{
	}

	internal unsafe static void bnk(CWindowsGuiApp* e)
	{
	}

	internal unsafe static void bnm(CWindowsGuiApp* e)
	{
		bnl(e, 0);
	}

	internal unsafe static AFX_MSGMAP* bnn(CWindowsGuiApp* e)
	{
		return bno();
	}

	internal unsafe static void bnp(CWindowsGuiApp* e)
	{
		bnl(e, 3);
	}
}

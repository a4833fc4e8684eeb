/*
 * Turns a WebBrowser into a rich-text editor. The constructor loads an HTML page from resources
 * and exposes the control to that page's script. HtmlText reads and writes the inner HTML of the
 * element with id theTextbox. Each formatting method runs a Document.ExecCommand and then returns
 * focus through the page's InitFocus script. Because the page loads asynchronously, a write to
 * HtmlText made before loading finishes is parked in pendingHtml and replayed in
 * OnDocumentCompleted. Enter and leave events are raised from WinForms focus changes, while
 * key-down and mouse-up are raised only when something calls the public OnEvent methods.
 */
using System;
using System.ComponentModel;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Security.Permissions;
using System.Windows.Forms;
using TalnoMex.iHunter.Properties;

namespace TalnoMex.iHunter.UI
{
    public class HtmlTextBox : WebBrowser
    {
        /// <summary>
        /// Id of the editable element inside the loaded page; whenever no element with this id can
        /// be reached, HtmlText falls back to pendingHtml.
        /// </summary>
        private const string EDITOR_ID = "theTextbox";

        private IContainer components;

        /// <summary>
        /// HtmlText written before the editor page has loaded; null when there is none.
        /// </summary>
        private string pendingHtml;

        /// <summary>
        /// Backing delegates for the four custom events; each is null until a handler is added and
        /// again after the last one is removed, so every raise checks for null first.
        /// </summary>
        private EventHandler HtmlEditorKeyDownEvent;

        private EventHandler HtmlEditorMouseUpEvent;

        private EventHandler HtmlEditorEnterEvent;

        private EventHandler HtmlEditorLeaveEvent;

        public event EventHandler HtmlEditorKeyDown
        {
            add
            {
                HtmlEditorKeyDownEvent = (EventHandler) Delegate.Combine(HtmlEditorKeyDownEvent, value);
            }
            remove
            {
                HtmlEditorKeyDownEvent = (EventHandler) Delegate.Remove(HtmlEditorKeyDownEvent, value);
            }
        }

        public event EventHandler HtmlEditorMouseUp
        {
            add
            {
                HtmlEditorMouseUpEvent = (EventHandler) Delegate.Combine(HtmlEditorMouseUpEvent, value);
            }
            remove
            {
                HtmlEditorMouseUpEvent = (EventHandler) Delegate.Remove(HtmlEditorMouseUpEvent, value);
            }
        }

        public event EventHandler HtmlEditorEnter
        {
            add
            {
                HtmlEditorEnterEvent = (EventHandler) Delegate.Combine(HtmlEditorEnterEvent, value);
            }
            remove
            {
                HtmlEditorEnterEvent = (EventHandler) Delegate.Remove(HtmlEditorEnterEvent, value);
            }
        }

        public event EventHandler HtmlEditorLeave
        {
            add
            {
                HtmlEditorLeaveEvent = (EventHandler) Delegate.Combine(HtmlEditorLeaveEvent, value);
            }
            remove
            {
                HtmlEditorLeaveEvent = (EventHandler) Delegate.Remove(HtmlEditorLeaveEvent, value);
            }
        }

        public string HtmlText
        {
            get
            {
                string htmlContent = string.Empty;

                try
                {
                    // Throws while the page is still loading or if the element is absent; then
                    // the text written meanwhile, if any, is the result.
                    htmlContent = Document.All[EDITOR_ID].InnerHtml;
                }
                catch 
                {
                    htmlContent = pendingHtml;
                }
                
                // Covers a read during loading when nothing was written: pendingHtml is then null,
                // and callers still receive an empty string.
                if (htmlContent == null)
                {
                    htmlContent = string.Empty;
                }

                return htmlContent;
            }
            set
            {
                string htmlContent = value;

                // Null is turned into an empty string so that a null pendingHtml can only mean
                // that no write is waiting.
                if (htmlContent == null)
                {
                    htmlContent = string.Empty;
                }

                try
                {
                    // A write before the document finishes loading is kept and written when the
                    // document completes.
                    Document.All[EDITOR_ID].InnerHtml = htmlContent;
                    // Clearing the parked value after a successful write keeps a later
                    // OnDocumentCompleted from replacing newer content with an older one.
                    pendingHtml = null;
                }
                catch 
                {
                    pendingHtml = htmlContent;
                }
            }
        }

        protected override void OnDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
        {
            base.OnDocumentCompleted(e);
            // Goes back through the HtmlText setter, which clears pendingHtml on success; if the
            // element is still unreachable, the value stays parked for the next completion.
            if (pendingHtml != null)
                HtmlText = pendingHtml;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
	
	    /// <summary>
	    /// With AllowNavigation off the control stays on its editor page, script errors from the
	    /// page are not shown, and the browser's own keyboard shortcuts are disabled.
	    /// </summary>
	    private void InitializeComponent()
        {
            this.SuspendLayout();

            this.AllowNavigation = false;
            this.ScriptErrorsSuppressed = true;
            this.WebBrowserShortcutsEnabled = false;

            this.ResumeLayout(false);
        }

		/// <summary>
		/// The browser settings are applied before Init assigns DocumentText and starts the page
		/// load.
		/// </summary>
		public HtmlTextBox()
		{
			InitializeComponent();
            Init();
		}

        private void Init()
        {
            // Loading is asynchronous; until it finishes, Document.All holds no editor element,
            // which is the case the pendingHtml path in HtmlText handles.
            this.DocumentText = Resources.HtmlContent;
            // Exposes this control to the page's script as window.external, so the page can call
            // public members such as OnEventKeyDown and OnEventMouseUp.
            this.ObjectForScripting = this;
        }
       
        protected override void OnEnter(EventArgs e)
        {
            base.OnEnter(e);

            if (HtmlEditorEnterEvent != null)
            {
                HtmlEditorEnterEvent(this, EventArgs.Empty);
            }

            // Subscribers are notified first, then keyboard focus is moved into the page through
            // its InitFocus script.
            this.GetFocus();
        }

        protected override void OnLeave(EventArgs e)
        {
            base.OnLeave(e);

            if (HtmlEditorLeaveEvent != null)
            {
                HtmlEditorLeaveEvent(this, EventArgs.Empty);
            }
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
        }

        /// <summary>
        /// Public so that page script can reach it through ObjectForScripting; it raises
        /// HtmlEditorMouseUp with this control as sender and empty arguments.
        /// </summary>
        public void OnEventMouseUp()
        {
            if (HtmlEditorMouseUpEvent != null)
            {
                HtmlEditorMouseUpEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Counterpart of OnEventMouseUp for HtmlEditorKeyDown, with the same sender and arguments.
        /// </summary>
        public void OnEventKeyDown()
        {
            if (HtmlEditorKeyDownEvent != null)
            {
                HtmlEditorKeyDownEvent(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Each editing method passes its command name to the document's ExecCommand with no UI
        /// shown, then calls OnWebBrowserCommandExecuted so that focus returns to the editor.
        /// </summary>
        public void Cut()
        {
            this.Document.ExecCommand("Cut", false, null);
            this.OnWebBrowserCommandExecuted();
        }

        public void Paste()
        {
            this.Document.ExecCommand("Paste", false, null);
            this.OnWebBrowserCommandExecuted();
        }

        public void Copy()
        {
            this.Document.ExecCommand("Copy", false, null);
            this.OnWebBrowserCommandExecuted();
        }

        public void Undo()
        {
            this.Document.ExecCommand("Undo", false, null);
            this.OnWebBrowserCommandExecuted();
        }

        public void Redo()
        {
            this.Document.ExecCommand("Redo", false, null);
            this.OnWebBrowserCommandExecuted();
        }

        public void Bold()
        {
            this.Document.ExecCommand("Bold", false, null);
            this.OnWebBrowserCommandExecuted();
        }

        public void Italic()
        {
            this.Document.ExecCommand("Italic", false, null);
            this.OnWebBrowserCommandExecuted();
        }

        public void InsertOrderedList()
        {
            this.Document.ExecCommand("InsertOrderedList", false, null);
            this.OnWebBrowserCommandExecuted();
        }

        public void InsertUnOrderedList()
        {
            this.Document.ExecCommand("InsertUnOrderedList", false, null);
            this.OnWebBrowserCommandExecuted();
        }

        public void Outdent()
        {
            this.Document.ExecCommand("Outdent", false, null);
            this.OnWebBrowserCommandExecuted();
        }

        public void Indent()
        {
            this.Document.ExecCommand("Indent", false, null);
            this.OnWebBrowserCommandExecuted();
        }

        public void Underline()
        {
            this.Document.ExecCommand("Underline", false, null);
            this.OnWebBrowserCommandExecuted();
        }

        public void StrikeThrough()
        {
            this.Document.ExecCommand("StrikeThrough", false, null);
            this.OnWebBrowserCommandExecuted();
        }

        public void SetFont(string fontName)
        {
            this.Document.ExecCommand("FontName", false, fontName);
            this.OnWebBrowserCommandExecuted();
        }

        /// <summary>
        /// The size goes to the FontSize command unchanged; the browser interprets the value, not
        /// this method.
        /// </summary>
        public void SetFontSize(int size)
        {
            this.Document.ExecCommand("FontSize", false, size);
            this.OnWebBrowserCommandExecuted();
        }

        /// <summary>
        /// Each component is formatted as two uppercase hex digits, so values are expected in 0 to
        /// 255; for example, 255, 128, 0 becomes #FF8000.
        /// </summary>
        public void SetForeColor(int red, int green, int blue)
        {
            this.Document.ExecCommand("ForeColor", false, string.Format("#{0}{1}{2}", red.ToString("X2"), green.ToString("X2"), blue.ToString("X2")));
            this.OnWebBrowserCommandExecuted();
        }

        public void SetBackColor(int red, int green, int blue)
        {
            this.Document.ExecCommand("BackColor", false, string.Format("#{0}{1}{2}", red.ToString("X2"), green.ToString("X2"), blue.ToString("X2")));
            this.OnWebBrowserCommandExecuted();
        }

        public void Superscript()
        {
            this.Document.ExecCommand("Superscript", false, null);
            this.OnWebBrowserCommandExecuted();
        }

        public void Subscript()
        {
            this.Document.ExecCommand("Subscript", false, null);
            this.OnWebBrowserCommandExecuted();
        }

        public void InsertHorizontalLine()
        {
            this.Document.ExecCommand("InsertHorizontalRule", false, null);
            this.OnWebBrowserCommandExecuted();
        }

        /// <summary>
        /// The tag goes straight to the FormatBlock command as the block element to apply.
        /// </summary>
        public void FormatBlock(string tag)
        {
            this.Document.ExecCommand("FormatBlock", false, tag);
            this.OnWebBrowserCommandExecuted();
        }

        public void JustifyLeft()
        {
            this.Document.ExecCommand("JustifyLeft", false, null);
            this.OnWebBrowserCommandExecuted();
        }

        public void JustifyRight()
        {
            this.Document.ExecCommand("JustifyRight", false, null);
            this.OnWebBrowserCommandExecuted();
        }

        public void JustifyFull()
        {
            this.Document.ExecCommand("JustifyFull", false, null);
            this.OnWebBrowserCommandExecuted();
        }

        public void JustifyCenter()
        {
            this.Document.ExecCommand("JustifyCenter", false, null);
            this.OnWebBrowserCommandExecuted();
        }

        public void JustifyNone()
        {
            this.Document.ExecCommand("JustifyNone", false, null);
            this.OnWebBrowserCommandExecuted();
        }

        public void ClearFormat()
        {
            this.Document.ExecCommand("RemoveFormat", false, null);
            this.OnWebBrowserCommandExecuted();
        }

        /// <summary>
        /// Unlike the formatting methods, SelectAll and Delete do not call
        /// OnWebBrowserCommandExecuted, so they leave focus where it was.
        /// </summary>
        public void SelectAll()
        {
            this.Document.ExecCommand("SelectAll", false, null);
        }

        public void Delete()
        {
            this.Document.ExecCommand("Delete", false, null);
        }

        /// <summary>
        /// Runs the page function InitFocus by name; both OnEnter and each formatting command reach
        /// the page's focus handling through this method.
        /// </summary>
        public void GetFocus()
        {
            this.Document.InvokeScript("InitFocus");
        }

        /// <summary>
        /// The single step run after each formatting command; for now it only restores focus to the
        /// editor.
        /// </summary>
        private void OnWebBrowserCommandExecuted()
        {
            this.GetFocus();
        }
    }
}

/*
 * Wraps a filter provider plugin so that its configuration editor, wizard pages and filter
 * creation are guarded. Any exception is reported through the inherited ErrorOccur event and null
 * is returned, while the Guid, Name and other common plugin members come from PluginWrapper.
 */
using System;
using System.Windows.Forms;


namespace TalnoMex.iHunter
{
    class FilterProviderWrapper : PluginWrapper, IFilterProvider
    {
        private IFilterProvider filterProvider = null;

        public FilterProviderWrapper(IFilterProvider filterProvider)
            : base(filterProvider)
        {
            this.filterProvider = filterProvider;
        }

        #region IFilterProvider 成员

        public UserControl GetFilterConfigureEditor()
        {
            try
            {
                return filterProvider.GetFilterConfigureEditor();
            }
            catch (Exception e)
            {
                OnPluginError(e);
                return null;
            }
        }

        public UserControl[] GetNewFilterWizardPages()
        {
            try
            {
                return filterProvider.GetNewFilterWizardPages();
            }
            catch (Exception e)
            {
                OnPluginError(e);
                // Null here means failure, so callers cannot tell it apart from a provider that
                // itself returns null instead of an empty page array.
                return null;
            }
        }

        public IFilter CreateFilterInstance(FilterInfo info)
        {
            try
            {
                return filterProvider.CreateFilterInstance(info);
            }
            catch (Exception e)
            {
                OnPluginError(e);
                // A null filter after this call means the filter described by info could not be
                // built, and the reason was already reported.
                return null;
            }
        }

        #endregion
    }
}

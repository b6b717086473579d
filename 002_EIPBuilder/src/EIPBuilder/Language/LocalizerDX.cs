/*
 * Supplies localized captions for the DevExpress message box buttons by looking up a matching key
 * in the "Common" section of Resource.Resx.MultiLanguage. Every other string id is passed to the
 * base DevExpress localizer.
 */
using System.Text;
using DevExpress.XtraEditors.Controls;

namespace EIPBuilder.Language
{
    class LocalizerDX : DevExpress.XtraEditors.Controls.Localizer
    {
        public override string GetLocalizedString(StringId id)
        {
            switch (id)
            {
                case StringId.XtraMessageBoxAbortButtonText:
                    return Resource.Resx.MultiLanguage.GetString("Common", "ABORT");
                case StringId.XtraMessageBoxCancelButtonText:
                    return Resource.Resx.MultiLanguage.GetString("Common", "CANCEL");
                case StringId.XtraMessageBoxIgnoreButtonText:
                    return Resource.Resx.MultiLanguage.GetString("Common", "IGNORE");
                case StringId.XtraMessageBoxNoButtonText:
                    return Resource.Resx.MultiLanguage.GetString("Common", "NO");
                case StringId.XtraMessageBoxOkButtonText:
                    return Resource.Resx.MultiLanguage.GetString("Common", "OK");
                case StringId.XtraMessageBoxRetryButtonText:
                    return Resource.Resx.MultiLanguage.GetString("Common", "RETRY");
                case StringId.XtraMessageBoxYesButtonText:
                    return Resource.Resx.MultiLanguage.GetString("Common", "YES");
                default:
                    // Any id that is not one of the seven button captions above keeps the text
                    // from the base localizer.
                    return base.GetLocalizedString(id);
            }
        }
    }
}

/*
 * Fixed string values for the layout save options: auto-save on, auto-save off, and prompt to
 * save.
 */
namespace Solvenor.Commons.Constants
{
    public class PreferenceConstants
    {
        public const string LayoutAutoSaveEnable = "LayoutAutoSave";
        public const string LayoutAutoSaveDisable = "LayoutDoNotSave";

        public const string PromptSaveLayout = "PromptSaveLayout";
    }
}

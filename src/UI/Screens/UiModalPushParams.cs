/*
 * Holds a modal's type, title, body and callbacks in read-only fields. The constructor is private,
 * so instances come only from the three factory methods. Each factory sets only the callbacks used
 * by its type's buttons and passes null for the others.
 */
using System;

namespace Assets.Code.UI.Screens
{
    public class UiModalPushParams : UiScreenPushParams
    {
        public readonly UiModalType modalType;

        public readonly string titleText;
        public readonly string bodyText;

        public readonly Action okAction;
        public readonly Action yesAction;
        public readonly Action noAction;
        public readonly Action cancelAction;

        private UiModalPushParams(UiModalType modalType,
            string titleText, string bodyText,
            Action okAction, Action yesAction, Action noAction, Action cancelAction)
        {
            this.modalType = modalType;

            this.titleText = titleText;
            this.bodyText = bodyText;

            this.okAction = okAction;
            this.yesAction = yesAction;
            this.noAction = noAction;
            this.cancelAction = cancelAction;
        }

        // ----------------------------------------------------------------------

        public static UiModalPushParams MakeOk(string titleText, string bodyText, Action okAction)
        {
            // Only the ok callback is set; yes, no and cancel are null.
            return new UiModalPushParams(UiModalType.Ok, titleText, bodyText, okAction, null, null, null);
        }

        public static UiModalPushParams MakeYesNo(string titleText, string bodyText,
            Action yesAction, Action noAction)
        {
            return new UiModalPushParams(UiModalType.YesNo, titleText, bodyText, null, yesAction, noAction, null);
        }

        public static UiModalPushParams MakeYesNoCancel(string titleText, string bodyText,
            Action yesAction, Action noAction, Action cancelAction)
        {
            // Cancel is the only callback the modal invokes with a null check, so null may be
            // passed for it here.
            return new UiModalPushParams(UiModalType.YesNoCancel, titleText, bodyText, null, yesAction, noAction, cancelAction);
        }
    }
}

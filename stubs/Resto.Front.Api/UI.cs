// Stand-in for the POS front's SDK (Resto.Front.Api): the dialogs the plugin opens and the input
// dialog's settings and results; only the members it calls.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.View;

namespace Resto.Front.Api.Data.View
{
    public enum NumericInputMode
    {
        NumericAndNumPad,
    }

    public class ExtendedInputDialogSettings
    {
        public NumericInputMode NumericInputMode { get; set; }
        public string TabTitleNumericString { get; set; }
        public bool EnablePhone { get; set; }
        public string TabTitlePhone { get; set; }
        public bool EnableCardSlider { get; set; }
        public string TabTitleBarcode { get; set; }
        public bool EnableBarcode { get; set; }
    }

    public interface IInputDialogResult
    {
    }

    public class PhoneInputDialogResult : IInputDialogResult
    {
        public string PhoneNumber { get; set; }
    }

    public class BarcodeInputDialogResult : IInputDialogResult
    {
        public string Barcode { get; set; }
    }

    public class CardInputDialogResult : IInputDialogResult
    {
        public string Track2 { get; set; }
    }

    public class StringInputDialogResult : IInputDialogResult
    {
        public string Result { get; set; }
    }
}

namespace Resto.Front.Api.UI
{
    public interface IReceiptPrinter
    {
    }

    public interface IViewManager
    {
        /// <summary>Null when the dialog is cancelled.</summary>
        IInputDialogResult ShowExtendedInputDialog(string title, string text, ExtendedInputDialogSettings settings);
        void ShowErrorPopup(string message);
        bool ShowYesNoPopup(string title, string text, string yesButton, string noButton);
        /// <summary>True for the first button, false for the second, null for the third.</summary>
        bool? ShowYesNoCancelPopup(string title, string text, string yesButton, string noButton, string cancelButton);
        /// <summary>The chosen index, or -1 when cancelled.</summary>
        int ShowChooserPopup(string title, List<string> items);
        /// <summary>The chosen item, or the default value when cancelled.</summary>
        T ShowChooserPopup<T>(string title, List<T> items, Func<T, string> textSelector);
    }
}

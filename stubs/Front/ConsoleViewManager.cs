// Stand-in POS front: the plugin's dialogs, printed on the console and answered by a typed line.
// It reads any TextReader, so a test scripts the answers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;

namespace FrontStandIn
{
    public class ConsoleViewManager : IViewManager
    {
        private readonly TextReader input;
        private readonly TextWriter output;

        public ConsoleViewManager(TextReader input, TextWriter output)
        {
            this.input = input;
            this.output = output;
        }

        public IInputDialogResult ShowExtendedInputDialog(string title, string text, ExtendedInputDialogSettings settings)
        {
            output.WriteLine($"== {title} {text}");
            output.WriteLine($"card N: {settings.TabTitleNumericString}" +
                (settings.EnablePhone ? $"; phone N: {settings.TabTitlePhone}" : "") +
                (settings.EnableBarcode ? $"; barcode N: {settings.TabTitleBarcode}" : "") +
                (settings.EnableCardSlider ? "; track N: карта" : "") + "; пустая строка: отмена");
            while (true)
            {
                var line = input.ReadLine()?.Trim();
                if (string.IsNullOrEmpty(line))
                    return null;
                var parts = line.Split(new[] { ' ' }, 2);
                var value = parts.Length > 1 ? parts[1].Trim() : "";
                switch (parts[0])
                {
                    case "card":
                        return new StringInputDialogResult { Result = value };
                    case "phone" when settings.EnablePhone:
                        return new PhoneInputDialogResult { PhoneNumber = value };
                    case "barcode" when settings.EnableBarcode:
                        return new BarcodeInputDialogResult { Barcode = value };
                    case "track" when settings.EnableCardSlider:
                        return new CardInputDialogResult { Track2 = value };
                }
                output.WriteLine("Неизвестный ввод: " + line);
            }
        }

        public void ShowErrorPopup(string message)
        {
            output.WriteLine("== Ошибка: " + message);
        }

        public bool ShowYesNoPopup(string title, string text, string yesButton, string noButton)
        {
            return Choose(title, text, new[] { yesButton, noButton }) == 0;
        }

        public bool? ShowYesNoCancelPopup(string title, string text, string yesButton, string noButton, string cancelButton)
        {
            var answer = Choose(title, text, new[] { yesButton, noButton, cancelButton });
            return answer == 0 ? true : answer == 1 ? false : (bool?)null;
        }

        public int ShowChooserPopup(string title, List<string> items)
        {
            return Choose(title, null, items);
        }

        public T ShowChooserPopup<T>(string title, List<T> items, Func<T, string> textSelector)
        {
            var answer = Choose(title, null, items.Select(textSelector).ToList());
            return answer < 0 ? default(T) : items[answer];
        }

        /// <summary>The chosen index; -1 for an empty line or the end of input.</summary>
        private int Choose(string title, string text, IList<string> options)
        {
            output.WriteLine("== " + title);
            if (!string.IsNullOrEmpty(text))
                output.WriteLine(text.Replace("\r\n", Environment.NewLine).TrimEnd());
            for (var i = 0; i < options.Count; i++)
                output.WriteLine($"  {i + 1}) {options[i]}");
            while (true)
            {
                var line = input.ReadLine()?.Trim();
                if (string.IsNullOrEmpty(line))
                    return -1;
                if (int.TryParse(line, out var number) && number >= 1 && number <= options.Count)
                    return number - 1;
                output.WriteLine($"Введите номер от 1 до {options.Count}");
            }
        }
    }
}

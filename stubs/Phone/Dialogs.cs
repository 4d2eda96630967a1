// Stand-in for the phone (Xamarin.Forms platform side): the alert, action sheet and prompt
// dialogs. Pages send them through MessagingCenter; the phone keeps them open until they are
// answered from the screen loop (answer <button text>) or a test (Screen.Answer / Dialog.Answer).
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public enum DialogKind
    {
        Alert,
        ActionSheet,
        Prompt
    }

    /// <summary>An open dialog.</summary>
    public sealed class Dialog
    {
        readonly Action<object> result;

        internal Dialog(DialogKind kind, string title, string message, string accept, string cancel, string destruction, IEnumerable<string> buttons, Action<object> result)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Accept = accept;
            Cancel = cancel;
            this.result = result;
            var all = new List<string>();
            if (kind == DialogKind.ActionSheet)
            {
                if (destruction != null)
                {
                    all.Add(destruction);
                }
                all.AddRange((buttons ?? Enumerable.Empty<string>()).Where(b => b != null));
                if (cancel != null)
                {
                    all.Add(cancel);
                }
            }
            else
            {
                if (accept != null)
                {
                    all.Add(accept);
                }
                if (cancel != null)
                {
                    all.Add(cancel);
                }
            }
            Buttons = all;
        }

        public DialogKind Kind { get; }

        public string Title { get; }

        public string Message { get; }

        public string Accept { get; }

        public string Cancel { get; }

        /// <summary>The buttons in the order they show (an action sheet: destruction, buttons, cancel).</summary>
        public IReadOnlyList<string> Buttons { get; }

        /// <summary>A prompt's text field (starts with its initial value).</summary>
        public string Text { get; set; }

        public string Placeholder { get; internal set; }

        public bool IsAnswered { get; private set; }

        /// <summary>Presses a button (by its text, case-insensitive); a prompt takes any other text as typed and accepted.</summary>
        public void Answer(string button)
        {
            if (IsAnswered)
            {
                throw new PhoneException("the dialog was already answered");
            }
            string match = Buttons.FirstOrDefault(b => b == button)
                ?? Buttons.FirstOrDefault(b => string.Equals(b?.Trim(), button?.Trim(), StringComparison.OrdinalIgnoreCase));
            object value;
            switch (Kind)
            {
                case DialogKind.Alert:
                    if (match == null)
                    {
                        throw new PhoneException($"the alert has no button \"{button}\" (buttons: {string.Join(", ", Buttons)})");
                    }
                    value = match == Accept && Accept != null;
                    break;
                case DialogKind.ActionSheet:
                    if (match == null)
                    {
                        throw new PhoneException($"the action sheet has no button \"{button}\" (buttons: {string.Join(", ", Buttons)})");
                    }
                    value = match;
                    break;
                default:
                    if (match != null && match == Cancel)
                    {
                        value = null;
                    }
                    else if (match != null && match == Accept)
                    {
                        value = Text ?? "";
                    }
                    else
                    {
                        // Text that matches no button ends a prompt as if it had been typed and
                        // accepted, and it becomes the result directly without going through Text.
                        // On a phone, the typed text is returned only when the accept button is
                        // pressed.
                        value = button ?? "";
                    }
                    break;
            }
            Close(value);
        }

        /// <summary>What the back key does: an alert answers false, an action sheet its cancel text (or null), a prompt null.</summary>
        public void Dismiss()
        {
            switch (Kind)
            {
                case DialogKind.Alert:
                    Close(false);
                    break;
                case DialogKind.ActionSheet:
                    Close(Cancel);
                    break;
                default:
                    Close(null);
                    break;
            }
        }

        void Close(object value)
        {
            IsAnswered = true;
            Dialogs.Remove(this);
            UiQueue.Invoke(() => result(value));
        }

        public override string ToString()
        {
            string kind = Kind == DialogKind.Alert ? "alert" : Kind == DialogKind.ActionSheet ? "action sheet" : "prompt";
            return $"{kind}: {Title} {Message} [{string.Join("] [", Buttons)}]";
        }
    }

    /// <summary>The dialogs open on the phone, oldest first (the first is the one shown).</summary>
    public static class Dialogs
    {
        static readonly List<Dialog> open = new List<Dialog>();
        static readonly object subscriber = new object();
        static bool subscribed;

        public static Dialog Current
        {
            get
            {
                lock (open)
                {
                    return open.FirstOrDefault();
                }
            }
        }

        public static IReadOnlyList<Dialog> Open
        {
            get
            {
                lock (open)
                {
                    return open.ToList();
                }
            }
        }

        internal static void Remove(Dialog d)
        {
            lock (open)
            {
                open.Remove(d);
            }
        }

        internal static void Clear()
        {
            lock (open)
            {
                open.Clear();
            }
        }

        static void Add(Dialog d)
        {
            lock (open)
            {
                open.Add(d);
            }
        }

        internal static void Subscribe()
        {
            if (subscribed)
            {
                return;
            }
            subscribed = true;
            UiQueue.DialogPending = () => Current != null;
            // Unlike the Xamarin.Forms Android platform, which shows a dialog as soon as its
            // signal arrives, each dialog here is only added to the open list. Its task stays
            // pending until Answer or Dismiss is called on it.
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, a) =>
            {
                Add(new Dialog(DialogKind.Alert, a.Title, a.Message, a.Accept, a.Cancel, null, null, v => a.SetResult((bool)v)));
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, a) =>
            {
                Add(new Dialog(DialogKind.ActionSheet, a.Title, null, null, a.Cancel, a.Destruction, a.Buttons?.ToList(), v => a.SetResult((string)v)));
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (page, a) =>
            {
                Add(new Dialog(DialogKind.Prompt, a.Title, a.Message, a.Accept, a.Cancel, null, null, v => a.SetResult((string)v))
                {
                    Text = a.InitialValue,
                    Placeholder = a.Placeholder
                });
            });
        }
    }
}

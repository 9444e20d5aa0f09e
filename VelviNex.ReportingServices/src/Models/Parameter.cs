/*
 * Wraps a Reporting Services ItemParameter so its name, prompt and flags can be edited with change
 * notifications. Each setter writes through to the wrapped Item and raises OnPropertyChanged only
 * when the value differs. PromptUser and MultiValue also set their matching Specified flags.
 * IsHidden is computed from the prompt text rather than stored.
 */
using Microsoft.ReportingServices.ReportService2010;

namespace VelviNex.ReportingServices.Models
{
    public class Parameter : ReportObject<ItemParameter>
    {
        public string Name
        {
            get { return Item.Name; }
            set
            {
                if (Item.Name == value)
                {
                    return;
                }

                Item.Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        /// <summary>
        /// Hidden means there is no prompt text; showing a hidden parameter uses its name as the
        /// prompt.
        /// </summary>
        public bool IsHidden
        {
            get { return string.IsNullOrWhiteSpace(Item.Prompt); }
            set
            {
                if (value)
                {
                    // The setter changes only DisplayText, which raises the IsHidden notification
                    // itself.
                    DisplayText = string.Empty;
                }
                else if (string.IsNullOrWhiteSpace(DisplayText))
                {
                    // If Name is itself blank, the prompt stays blank and the parameter remains
                    // hidden.
                    DisplayText = Name;
                }
            }
        }

        public bool PromptUser
        {
            // An unspecified PromptUser reads as true.
            get { return !Item.PromptUserSpecified || Item.PromptUser; }
            set
            {
                if (Item.PromptUserSpecified && Item.PromptUser == value)
                {
                    return;
                }

                // Assigning true to an unspecified value still writes and notifies, even though
                // the getter already read true.
                Item.PromptUser = value;
                Item.PromptUserSpecified = true;
                OnPropertyChanged(nameof(PromptUser));
            }
        }

        public string DisplayText
        {
            get { return Item.Prompt; }
            set
            {
                if (Item.Prompt == value)
                {
                    return;
                }

                Item.Prompt = value;
                OnPropertyChanged(nameof(DisplayText));
                // IsHidden is raised as well because it is computed from the prompt.
                OnPropertyChanged(nameof(IsHidden));
            }
        }

        public bool SupportsMultipleValues
        {
            // Unlike PromptUser, this reads the stored value whether or not MultiValueSpecified is
            // set.
            get { return Item.MultiValue; }
            set
            {
                // The Specified check makes the first assignment of false still mark the value as
                // specified.
                if (Item.MultiValueSpecified && Item.MultiValue == value)
                {
                    return;
                }

                Item.MultiValue = value;
                Item.MultiValueSpecified = true;
                OnPropertyChanged(nameof(SupportsMultipleValues));
            }
        }

        /// <summary>
        /// Starts from a new ItemParameter with no prompt, so IsHidden reads true until DisplayText
        /// is set.
        /// </summary>
        public Parameter()
            : this(new ItemParameter())
        {

        }

        public Parameter(ItemParameter baseItem)
            : base(baseItem)
        {

        }
    }
}

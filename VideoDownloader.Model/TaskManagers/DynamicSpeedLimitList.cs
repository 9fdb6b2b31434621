using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace VideoDownloader.TaskManagers
{
    /// <summary>
    /// The choices of a limit combo box: "Unlimited" and numbers with a unit. A number the user types
    /// that is not among them is added in order, and CollectionChanged tells it.
    /// </summary>
    public class DynamicSpeedLimitList
    {
        public const string Unlimited = "Unlimited";

        private readonly ObservableCollection<string> m_items = new ObservableCollection<string>();
        private readonly string m_unit;

        public delegate void CollectionChangedEventHandler();

        public DynamicSpeedLimitList(string unit, params int[] values)
        {
            m_unit = unit;
            m_items.Add(Unlimited);
            foreach (int value in values)
            {
                m_items.Add(Format(value));
            }
        }

        public event CollectionChangedEventHandler CollectionChanged;

        public ObservableCollection<string> Items
        {
            get { return m_items; }
        }

        /// <summary>
        /// The number a choice stands for, 0 for Unlimited or text without a number.
        /// </summary>
        public static int Parse(string text)
        {
            Match m = Regex.Match(text ?? string.Empty, @"^\s*(\d+)");
            int value;
            return m.Success && int.TryParse(m.Groups[1].Value, NumberStyles.None, CultureInfo.InvariantCulture, out value)
                ? value
                : 0;
        }

        public string Format(int value)
        {
            if (value <= 0)
            {
                return Unlimited;
            }
            return string.IsNullOrEmpty(m_unit) ? value.ToString(CultureInfo.InvariantCulture) : value + " " + m_unit;
        }

        /// <summary>
        /// The choices, with value among them.
        /// </summary>
        public ObservableCollection<string> GetList(string value)
        {
            int number = Parse(value);
            string text = Format(number);
            if (number > 0 && !m_items.Contains(text))
            {
                int index = 1;
                while (index < m_items.Count && Parse(m_items[index]) < number)
                {
                    ++index;
                }
                m_items.Insert(index, text);
                var handler = CollectionChanged;
                if (handler != null)
                {
                    handler();
                }
            }
            return m_items;
        }
    }
}

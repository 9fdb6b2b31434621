/*
 * Captures a URL and two automation delegates, and passes them on to a new ParsingViewModel each
 * time one is requested.
 */
using System;
using VideoDownloader.Model.Automation;
using VideoDownloader.ViewModels;

namespace VideoDownloader.Facades
{
    public class ParsingViewModelFacade
    {
        private readonly string _url;
        /// <summary>
        /// Kept as delegates and passed on without being invoked; the facade itself never reads the
        /// flag or the parameters.
        /// </summary>
        private readonly Func<bool> _isAutomationEnabled;
        private readonly Func<AutomationParameters> _automationParameters;

        public ParsingViewModelFacade(string url, Func<bool> isAutomationEnabled, Func<AutomationParameters> automationParameters)
        {
            _url = url;
            _isAutomationEnabled = isAutomationEnabled;
            _automationParameters = automationParameters;
        }

        public ParsingViewModel CreateParsingViewModel()
        {
            return new ParsingViewModel(_url, _isAutomationEnabled, _automationParameters);
        }
    }
}

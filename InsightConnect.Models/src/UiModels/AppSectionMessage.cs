/*
 * Carries a sequence of navigation sections and an untyped parameter, both assigned once by the
 * constructor with no null checks.
 */
using System.Collections.Generic;

namespace InsightConnect.Models.UiModels
{
    public class AppSectionMessage
    {
        public IEnumerable<AppSection> AppSections { get; }
        public object Parameter { get; }
        public AppSectionMessage(IEnumerable<AppSection> appSections, object parameter)
        {
            AppSections = appSections;
            Parameter = parameter;
        }
    }
}

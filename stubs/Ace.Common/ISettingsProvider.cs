// Stand-in for the ACE common library: a source of settings of one type.
using System.Collections.Generic;

namespace Ixdalin.Ace.Common
{
    public interface ISettingsProvider<T>
    {
        T GetSettings();
        T GetSettings(IDictionary<string, string> parameters);
    }
}

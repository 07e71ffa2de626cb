/*
 * Key-based options store holding struct values, which are set and returned as nullable, plain
 * strings and string dictionaries. It also looks up named connection strings and their provider
 * names.
 */
using System.Collections.Generic;

namespace RENVETRO.Services.Interfaces.OptionsService;

public interface IOptionsProvider
{
    void SetOption<T>(string key, T objectValue) where T : struct;
    void SetOption<T>(string key, T? objectValue) where T : struct;
    void SetOption(string key, string value); 
    T? GetOption<T>(string key) where T : struct;
    string GetOption(string key);
    Dictionary<string, string> GetDictOption(string key);
    void SetDictOption(string key, Dictionary<string, string> value);
    string GetConnectionString(string name);
    string GetConnectionProviderName(string name);
}

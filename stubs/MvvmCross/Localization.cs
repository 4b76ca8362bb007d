// Replacement for MvvmCross's localization (MvvmCross.Localization) and its JsonLocalization plugin: texts
// kept per namespace, type and key, loaded from JSON files through the platform's resource loader.
using System;
using System.Collections.Generic;
using System.Globalization;
using MvvmCross.Converters;
using MvvmCross.Localization;
using MvvmCross.Plugin.ResourceLoader;
using Newtonsoft.Json;

namespace MvvmCross.Localization
{
    public interface IMvxTextProvider
    {
        string GetText(string namespaceKey, string typeKey, string name);
    }

    public interface IMvxLanguageBinder
    {
        string GetText(string entryKey);
    }

    public class MvxLanguageBinder : IMvxLanguageBinder
    {
        private readonly string _namespaceName;
        private readonly string _typeName;

        public MvxLanguageBinder(string namespaceName, string typeName)
        {
            _namespaceName = namespaceName;
            _typeName = typeName;
        }

        public string GetText(string entryKey)
        {
            return Mvx.IoCProvider.Resolve<IMvxTextProvider>().GetText(_namespaceName, _typeName, entryKey);
        }
    }

    /// <summary>
    /// Binds a static label: the value is a language binder and the parameter the key of the text.
    /// </summary>
    public class MvxLanguageConverter : MvxValueConverter<IMvxLanguageBinder, string>
    {
        protected override string Convert(IMvxLanguageBinder value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.GetText((string)parameter);
        }
    }
}

namespace MvvmCross.Plugin.JsonLocalization
{
    public interface IMvxTextProviderBuilder
    {
        IMvxTextProvider TextProvider { get; }
        void LoadResources(string whichLocalizationFolder);
    }

    /// <summary>
    /// Each entry of ResourceFiles names a type key and its file; LoadResources reads the default files
    /// under the root folder, then lets the files of the chosen localization folder override them.
    /// </summary>
    public abstract class MvxTextProviderBuilder : IMvxTextProviderBuilder, IMvxTextProvider
    {
        private readonly string _generalNamespaceKey;
        private readonly string _rootFolder;
        private Dictionary<string, string> _texts = new Dictionary<string, string>();

        protected MvxTextProviderBuilder(string generalNamespaceKey, string rootFolder)
        {
            _generalNamespaceKey = generalNamespaceKey;
            _rootFolder = rootFolder;
        }

        protected abstract IDictionary<string, string> ResourceFiles { get; }

        public IMvxTextProvider TextProvider => this;

        public void LoadResources(string whichLocalizationFolder)
        {
            var texts = new Dictionary<string, string>();
            var loader = Mvx.IoCProvider.Resolve<IMvxResourceLoader>();
            foreach (var folder in new[] { _rootFolder, string.IsNullOrEmpty(whichLocalizationFolder) ? null : _rootFolder + "/" + whichLocalizationFolder })
            {
                if (folder == null)
                    continue;
                foreach (var file in ResourceFiles)
                {
                    var json = loader.GetTextResource(folder + "/" + file.Value + ".json");
                    foreach (var entry in JsonConvert.DeserializeObject<Dictionary<string, string>>(json))
                        texts[Key(_generalNamespaceKey, file.Key, entry.Key)] = entry.Value;
                }
            }
            _texts = texts;
        }

        /// <summary>
        /// A key with no text gives the key itself, as MvvmCross does with masked errors.
        /// </summary>
        public string GetText(string namespaceKey, string typeKey, string name)
        {
            return _texts.TryGetValue(Key(namespaceKey, typeKey, name), out var text) ? text : name;
        }

        private static string Key(string namespaceKey, string typeKey, string name) => namespaceKey + "|" + typeKey + "|" + name;
    }
}

/*
 * Builds the MvvmCross JSON text provider and loads a language at construction. Every listed view
 * model, plus StringHelper, reads strings from the same "Translate" resource. The language follows
 * the current UI culture.
 */
using System.Collections.Generic;
using System.Globalization;
using MvvmCross;
using MvvmCross.Plugin.JsonLocalization;
using Xamarin.Essentials;

namespace PogodaTorun.Core
{
    public class TextProviderBuilder : MvxTextProviderBuilder
    {
        public TextProviderBuilder() : base( Constants.GeneralNamespace, Constants.RootFolderForResources)
        {
            SetLanguage();
        }

        /// <summary>
        /// A new dictionary is built on each read, and each key is a type name mapped to the shared
        /// resource file name.
        /// </summary>
        protected override IDictionary<string, string> ResourceFiles =>
            new Dictionary<string, string>
            {
                {nameof(BaseViewModel), "Translate"},
                {nameof(MainViewModel), "Translate"},
                {nameof(CurrentConditionsViewModel), "Translate" },
                {nameof(ForecastViewModel), "Translate" },
                {nameof(GraphsViewModel), "Translate" },
                {nameof(CommentViewModel), "Translate" },
                {nameof(StringHelper), "Translate" }
            };
        
        /// <summary>
        /// Can be called again after the UI culture changes to reload resources for the new
        /// language.
        /// </summary>
        public void SetLanguage()
        {
            var language = "";
            // Only a UI culture whose two-letter code is "pl" skips the "English" resource set.
            if( CultureInfo.CurrentUICulture.TwoLetterISOLanguageName != "pl" )
                language = "English";
            LoadResources(language);
        }
    }
}

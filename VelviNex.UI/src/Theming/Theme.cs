/*
 * Keeps a registry that maps theme names to ResourceDictionary types, and swaps the application's
 * merged theme dictionaries when a theme is chosen by name. A merged dictionary counts as a theme
 * if it contains the "PSFTheme.Name" key, whose value is the theme's name; a type without that
 * value falls back to its type name. AddTheme and AddThemesWith fill the registry, and a type
 * belonging to the active theme is merged in at once. ChangeTheme instantiates every type
 * registered under a name, replaces all theme dictionaries in Application.Current.Resources,
 * reapplies the icon choice and raises ThemeChanged. The registry is static state guarded by a
 * lock on itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using VelviNex.UI.Shared;

namespace VelviNex.UI.Theming
{

    public static class Theme
    {
        /// <summary>
        /// Null means no preference, and UpdateThemeLogo then leaves the icon untouched.
        /// </summary>
        private static bool? _useIrisLogo = null;
        
        public static string CurrentThemeName
        {
            get
            {
                // Uses the first merged dictionary that carries the theme key, and gives null when
                // there is no application or no theme is merged.
                var themeDictionary = EnumerateCurrentTheme()?.FirstOrDefault();

                return themeDictionary == null ? null : GetThemeName(themeDictionary);
            }
        }

        public static bool? UseIrisLogo
        {
            get
            {
                return _useIrisLogo;
            }
            set
            {
                if (_useIrisLogo != value)
                {
                    _useIrisLogo = value;
                    // The icon is rewritten only on an actual change, so setting the same value
                    // again does nothing.
                    UpdateThemeLogo();
                }
            }
        }
        
        public static event EventHandler ThemeChanged;

        private static IEnumerable<ResourceDictionary> EnumerateCurrentTheme()
        {
            return Application.Current
                ?.Resources
                .MergedDictionaries
                .Where(IsThemeDictionary);
        }

        /// <summary>
        /// Builds a throwaway instance through the parameterless constructor to read its declared
        /// name; without such a constructor, the type's own name is the key.
        /// </summary>
        private static string GetThemeName(Type themeType)
        {
            var themeDictionary = CreateThemeFromType(themeType);

            return themeDictionary == null ? themeType.Name : GetThemeName(themeDictionary);
        }

        private static string GetThemeName(ResourceDictionary resourceDictionary)
        {
            return resourceDictionary["PSFTheme.Name"] as string ?? resourceDictionary.GetType().Name;
        }

        private static bool IsThemeDictionary(ResourceDictionary resourceDictionary)
        {
            return resourceDictionary.Contains("PSFTheme.Name");
        }

        private static ResourceDictionary CreateThemeFromType(Type themeType)
        {
            return themeType.GetConstructor(Type.EmptyTypes)?.Invoke(null) as ResourceDictionary;
        }
        
        public static void AddTheme<TTheme>() where TTheme : ResourceDictionary
        {
            AddTheme(typeof(TTheme));
        }

        public static void AddTheme(Type themeType)
        {
            AddTheme(themeType, true);
        }

        /// <summary>
        /// ChangeTheme passes false because it merges the dictionaries itself.
        /// </summary>
        private static void AddTheme(Type themeType, bool checkCurrentTheme)
        {
            if (themeType == null) throw new ArgumentNullException(nameof(themeType));

            if (!typeof(ResourceDictionary).IsAssignableFrom(themeType))
            {
                throw new ArgumentException($"The type {themeType.FullName} is not a supported theme type.");
            }

            // The name is the registry key, so several types with the same declared name form one
            // theme made of several dictionaries.
            var themeName = GetThemeName(themeType);

            lock (_themeDictionaries)
            {
                if (_themeDictionaries.ContainsKey(themeName))
                {
                    var types = _themeDictionaries[themeName];
                    // A type already registered is not added a second time, so registering it
                    // again does nothing to the registry.
                    if (!types.Contains(themeType))
                    {
                        types.Add(themeType);
                    }
                }
                else
                {
                    _themeDictionaries.Add(themeName, new Collection<Type> { themeType });
                }
            }

            // Merges a fresh instance only if no instance of this exact type is already merged, so
            // adding the same type twice never duplicates it.
            if (checkCurrentTheme && themeName == CurrentThemeName && CreateThemeFromType(themeType) is ResourceDictionary rd)
            {
                var dictionaries = Application.Current?.Resources;

                if (dictionaries != null && !dictionaries.MergedDictionaries.Any(md => themeType.IsInstanceOfType(md)))
                {
                    dictionaries.MergedDictionaries.Add(rd);
                    ThemeChanged?.Invoke(null, EventArgs.Empty);
                }
            }
        }

        public static void AddThemesWith<TTheme>() where TTheme : ResourceDictionary
        {
            var themeType = typeof(TTheme);
            var themeNamespace = themeType.Namespace;
            // Monitor locks are reentrant, so the nested lock inside AddTheme on the same thread
            // does not block.
            lock (_themeDictionaries)
            {
                // Takes every class in the same assembly and the exact same namespace that derives
                // from ResourceDictionary, the generic argument included.
                var types = themeType.Assembly.GetTypes().Where(t =>
                    t.IsClass &&
                    String.Equals(t.Namespace, themeNamespace, StringComparison.Ordinal) &&
                    typeof(ResourceDictionary).IsAssignableFrom(t));
                foreach (var type in types)
                {
                    AddTheme(type, true);
                }
            }
        }

        public static object GetThemeResource(object key)
        {
            // Searches the theme dictionaries in merge order and returns the first non-null value,
            // or null when no application exists.
            return EnumerateCurrentTheme()
                ?.Select(t => t[key])
                .FirstOrDefault(v => v != null);
        }

        public static bool ChangeTheme(string themeName)
        {
            if (String.IsNullOrEmpty(themeName)) throw new ArgumentException("Theme name cannot be blank", nameof(themeName));

            Collection<Type> types;

            lock (_themeDictionaries)
            {
                if (!_themeDictionaries.TryGetValue(themeName, out types))
                {
                    return false;   // Theme with the specified name is not known
                }
            }

            // Each call creates new instances, so a theme is never shared between two switches.
            var dictionaries = types
                .Select(CreateThemeFromType)
                .Where(t => t != null)
                .ToList();

            // If any type lacks a parameterless constructor, the whole theme is refused instead of
            // being applied in part.
            if (dictionaries.Count != types.Count)
            {
                return false;   // Theme with specified name has a null instance
            }

            ChangeTheme(dictionaries);

            return true;
        }

        public static void ChangeTheme(ICollection<ResourceDictionary> dictionaries)
        {
            if (dictionaries == null) throw new ArgumentNullException(nameof(dictionaries));

            var themeResourceDictionary = Application.Current?.Resources;

            if (themeResourceDictionary == null)
            {
                return;
            }

            lock (_themeDictionaries)
            {
                foreach (var rd in dictionaries)
                {
                    // Dictionaries passed in directly are registered under their own name so that
                    // GetThemeNames lists them; false keeps AddTheme from merging them a second
                    // time.
                    var themeName = GetThemeName(rd);
                    if (!_themeDictionaries.ContainsKey(themeName))
                    {
                        AddTheme(rd.GetType(), false);
                    }
                }

                // BeginInit and EndInit group the removals and additions into one update of the
                // resources.
                themeResourceDictionary.BeginInit();

                // Walking backwards keeps RemoveAt from shifting indices not yet visited; merged
                // dictionaries that are not themes stay in place.
                for (int i = themeResourceDictionary.MergedDictionaries.Count - 1; i >= 0; i--)
                {
                    if (IsThemeDictionary(themeResourceDictionary.MergedDictionaries[i]))
                    {
                        themeResourceDictionary.MergedDictionaries.RemoveAt(i);
                    }
                }

                themeResourceDictionary.MergedDictionaries.AddRange(dictionaries);
                themeResourceDictionary.EndInit();
            }

            // The new dictionaries carry their own icon, so the stored preference is applied again
            // after every switch.
            UpdateThemeLogo();
            ThemeChanged?.Invoke(null, EventArgs.Empty);
        }

        public static IEnumerable<string> GetThemeNames()
        {
            lock (_themeDictionaries)
            {
                // Returns a copy, so callers can enumerate it without holding the lock.
                return _themeDictionaries.Keys.ToList();
            }
        }

        private static readonly Dictionary<string, Collection<Type>> _themeDictionaries = new Dictionary<string, Collection<Type>>();

        private static void UpdateThemeLogo()
        {
            if (UseIrisLogo is not { } useIrisLogoValue)
            {
                return;
            }

            foreach (var iconResourceName in new[] { "Theme.Window.Icon" })
            {
                // Only the first theme dictionary holding the icon key is changed; if none holds
                // it, nothing happens.
                var resources = EnumerateCurrentTheme()?
                    .FirstOrDefault(rd => rd.Contains(iconResourceName));

                if (resources == null)
                {
                    return;
                }

                // The current icon counts as the Iris one only if it is a BitmapFrame whose
                // decoder string parses as an absolute URI with a path ending in "IRIS.ico"; any
                // other image counts as not Iris.
                var isIrisLogo = resources[iconResourceName] is BitmapFrame bitmapFrame
                    && Uri.TryCreate(bitmapFrame.Decoder?.ToString(), UriKind.Absolute, out var iconUri)
                    && iconUri.LocalPath.EndsWith("IRIS.ico");

                if (isIrisLogo == useIrisLogoValue)
                {
                    return;
                }

                // The change lands in the merged theme instance, so it lasts until the next
                // ChangeTheme, which calls this method again.
                resources.Remove(iconResourceName);

                const string baseUri = "pack://application:,,,/VelviNex.UI;component/";
                // A pack URI into this assembly's resources: true loads IRIS.ico and false loads
                // PSF.ico.
                resources.Add(iconResourceName, BitmapFrame.Create(new Uri(baseUri + (useIrisLogoValue ? "IRIS.ico" : "PSF.ico"), UriKind.Absolute)));
            }
        }
    }
}

/*
 * Turns a string key into an Avalonia FontFamily once, when the object is built. A key with a dot
 * goes straight to the FontFamily constructor. A key equal to a FontAssetsName member's name is
 * looked up in the current application's resources. Any other key is passed to the constructor as
 * a font name.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using System;

namespace pelneza.Models
{
    public class RemoveMarkFontFamily
    {
        private string _ReachFontFamilyKey;
        private Avalonia.Media.FontFamily _FontFamily;
        /// <summary>
        /// 到达字符串键
        /// </summary>
        public string ReachFontFamilyKey { get => _ReachFontFamilyKey;
            set
            {
                _ReachFontFamilyKey = value;
            }
        }
        /// <summary>
        /// 字体对象
        /// </summary>
        public Avalonia.Media.FontFamily FontFamily { get => _FontFamily;
            // The private setter means FontFamily is never updated when ReachFontFamilyKey is
            // reassigned.
            private set
            {
                _FontFamily = value;
            }
        }
        public RemoveMarkFontFamily(string searchKey) {
            // The key is stored before validation, so even a null key is kept.
            this.ReachFontFamilyKey = searchKey;
            // A null or empty key throws here: Avalonia's FontFamily rejects an empty name.
            if (string.IsNullOrEmpty(searchKey))
            {
                this.FontFamily = new Avalonia.Media.FontFamily("");
                return;
            }
            //来自于本地url
            if (this.ReachFontFamilyKey.Contains("."))
                this.FontFamily = new Avalonia.Media.FontFamily(this.ReachFontFamilyKey);
            else
            {
                
                //先检查官方字体资源中有无
                foreach (var name in Enum.GetValues(typeof(FontAssetsName)))
                {
                    // The match is exact and case-sensitive, so "abc" does not match a member
                    // named "Abc".
                    if (name.ToString() == this.ReachFontFamilyKey)
                    {
                       
                        object myFontFamily;
                        Avalonia.Application.Current.TryFindResource(this.ReachFontFamilyKey,
                            out myFontFamily);
                        // This is null if the resource is missing or not a FontFamily, and there
                        // is no fallback after it.
                        this.FontFamily = myFontFamily as Avalonia.Media.FontFamily;
                        return;
                    }
                }
                this.FontFamily = new Avalonia.Media.FontFamily(this.ReachFontFamilyKey);
            }
           

        }
    }
}

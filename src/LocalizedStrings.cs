/*
 * Resolves a fixed set of user-interface strings once, during static initialization. It picks the
 * table for the current UI language and falls back to English per key. Each field starts out
 * holding a lookup key and is then overwritten with its translated text, so callers read display
 * text directly. Some texts keep :brand and :url placeholder tokens that this class leaves
 * unreplaced. The translation tables are discarded once every field has been resolved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

internal static class LocalizedStrings
{
    /// <summary>
    /// After the static constructor finishes, this and the six fields below hold translated text,
    /// not the key names they are first given.
    /// </summary>
    internal static readonly string BrandSetupKey;
    internal static readonly string CancelKey;
    internal static readonly string ConfirmCancelKey;
    internal static readonly string UrlErrorKey;
    internal static readonly string ConnectionErrorKey;
    internal static readonly string RetryKey;
    internal static readonly string ManualDownloadKey;
    /// <summary>
    /// Maps a two-letter language code to a key-to-text table. It is set to null at the end of the
    /// static constructor, so it is unavailable afterwards.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<string, string>> Translations;

    /// <summary>
    /// Readonly static fields may be assigned more than once here, which lets each field serve
    /// first as a key and then as its text.
    /// </summary>
    static LocalizedStrings()
    {
        // The keys must be assigned before the Translations initializer below, since the
        // dictionaries are built using the current field values as their keys.
        BrandSetupKey = "brand_setup";
        CancelKey = "cancel";
        ConfirmCancelKey = "are_you_sure_cancel";
        UrlErrorKey = "url_error";
        ConnectionErrorKey = "connection_error";
        RetryKey = "retry";
        ManualDownloadKey = "manual_download";
        // Each of the ten language tables holds an entry for all seven keys. Keys are compared
        // case-sensitively by the default string comparer, and the language codes are lowercase to
        // match TwoLetterISOLanguageName.
        Translations = new Dictionary<string, Dictionary<string, string>>
        {
            {
                "en",
                new Dictionary<string, string>
                {
                    {
                        BrandSetupKey,
                        ":brand Setup"
                    },
                    {
                        CancelKey,
                        "Cancel"
                    },
                    {
                        ConfirmCancelKey,
                        "Are you sure you want to cancel the setup?"
                    },
                    {
                        UrlErrorKey,
                        "Failed to open your web browser. Please visit :url."
                    },
                    {
                        ConnectionErrorKey,
                        "Setup requires an active internet connection. Please check your settings."
                    },
                    {
                        RetryKey,
                        "Retry"
                    },
                    {
                        ManualDownloadKey,
                        "Manual Download"
                    }
                }
            },
            {
                "zh",
                new Dictionary<string, string>
                {
                    {
                        BrandSetupKey,
                        ":brand安装"
                    },
                    {
                        CancelKey,
                        "取消"
                    },
                    {
                        ConfirmCancelKey,
                        "您确定要取消安装吗？"
                    },
                    {
                        UrlErrorKey,
                        "打开浏览器失败。请手动访问 :url。"
                    },
                    {
                        ConnectionErrorKey,
                        "安装:brand需要互联网连接。请检查您的设置。"
                    },
                    {
                        RetryKey,
                        "重试"
                    },
                    {
                        ManualDownloadKey,
                        "手动下载"
                    }
                }
            },
            {
                "de",
                new Dictionary<string, string>
                {
                    {
                        BrandSetupKey,
                        ":brand Setup"
                    },
                    {
                        CancelKey,
                        "Abbrechen"
                    },
                    {
                        ConfirmCancelKey,
                        "Bist du sicher, dass du das Setup abbrechen möchtest?"
                    },
                    {
                        UrlErrorKey,
                        "Fehler beim Öffnen deines Browsers. Bitte besuche :url."
                    },
                    {
                        ConnectionErrorKey,
                        "Setup erfordert eine aktive Internetverbindung. Bitte überprüfe deine Einstellungen."
                    },
                    {
                        RetryKey,
                        "Wiederholen"
                    },
                    {
                        ManualDownloadKey,
                        "Manueller Download"
                    }
                }
            },
            {
                "fr",
                new Dictionary<string, string>
                {
                    {
                        BrandSetupKey,
                        ":brand Setup"
                    },
                    {
                        CancelKey,
                        "Annuler"
                    },
                    {
                        ConfirmCancelKey,
                        "Es-tu sûr de vouloir annuler la configuration?"
                    },
                    {
                        UrlErrorKey,
                        "Impossible d'ouvrir ton navigateur web. Merci de visiter :url."
                    },
                    {
                        ConnectionErrorKey,
                        "La configuration nécessite une connexion internet active. Veuillez vérifier vos paramètres."
                    },
                    {
                        RetryKey,
                        "Réessayer"
                    },
                    {
                        ManualDownloadKey,
                        "Téléchargement manuel"
                    }
                }
            },
            {
                "es",
                new Dictionary<string, string>
                {
                    {
                        BrandSetupKey,
                        "Instalación de :brand"
                    },
                    {
                        CancelKey,
                        "Cancelar"
                    },
                    {
                        ConfirmCancelKey,
                        "¿Realmente quieres cancelar la instalación?"
                    },
                    {
                        UrlErrorKey,
                        "No se ha podido abrir tu navegador web. Visita :url."
                    },
                    {
                        ConnectionErrorKey,
                        "La configuración requiere una conexión activa a Internet. Revisa tu configuración."
                    },
                    {
                        RetryKey,
                        "Reintentar"
                    },
                    {
                        ManualDownloadKey,
                        "Descarga manual"
                    }
                }
            },
            {
                "pt",
                new Dictionary<string, string>
                {
                    {
                        BrandSetupKey,
                        "Instalação do :brand"
                    },
                    {
                        CancelKey,
                        "Cancelar"
                    },
                    {
                        ConfirmCancelKey,
                        "Tem certeza que deseja cancelar a instalação?"
                    },
                    {
                        UrlErrorKey,
                        "Falha ao abrir o seu navegador web. Visite :url."
                    },
                    {
                        ConnectionErrorKey,
                        "A instalação requer uma conexão de internet ativa. Por favor, verifique suas configurações."
                    },
                    {
                        RetryKey,
                        "Repetir"
                    },
                    {
                        ManualDownloadKey,
                        "Download manual"
                    }
                }
            },
            {
                "tr",
                new Dictionary<string, string>
                {
                    {
                        BrandSetupKey,
                        ":brand Ayarları"
                    },
                    {
                        CancelKey,
                        "Vazgeç"
                    },
                    {
                        ConfirmCancelKey,
                        "Kurulumu iptal etmek istediğinden emin misin?"
                    },
                    {
                        UrlErrorKey,
                        "İnternet tarayıcın açılırken hata oluştu. Lütfen şu adrese git :url."
                    },
                    {
                        ConnectionErrorKey,
                        ":brand ayarları için aktif internet bağlantısı gereklidir. Lütfen ayarlarını kontrol et."
                    },
                    {
                        RetryKey,
                        "Tekrar dene"
                    },
                    {
                        ManualDownloadKey,
                        "Manüel İndirme"
                    }
                }
            },
            {
                "ja",
                new Dictionary<string, string>
                {
                    {
                        BrandSetupKey,
                        ":brand設定"
                    },
                    {
                        CancelKey,
                        "キャンセル"
                    },
                    {
                        ConfirmCancelKey,
                        "設定をキャンセルしてもよろしいですか？"
                    },
                    {
                        UrlErrorKey,
                        "Webブラウザを開けませんでした。:urlにアクセスしてください。"
                    },
                    {
                        ConnectionErrorKey,
                        ":brand設定にはインターネット接続が必要です。設定を確認してください。"
                    },
                    {
                        RetryKey,
                        "再試行"
                    },
                    {
                        ManualDownloadKey,
                        "手動ダウンロード"
                    }
                }
            },
            {
                "ko",
                new Dictionary<string, string>
                {
                    {
                        BrandSetupKey,
                        ":brand 설치"
                    },
                    {
                        CancelKey,
                        "취소"
                    },
                    {
                        ConfirmCancelKey,
                        "설치를 취소할까요?"
                    },
                    {
                        UrlErrorKey,
                        "웹 브라우저를 열지 못했습니다. :url(을)를 방문하세요."
                    },
                    {
                        ConnectionErrorKey,
                        ":brand를 설치하려면 인터넷에 연결되어 있어야 합니다. 설정을 확인하세요."
                    },
                    {
                        RetryKey,
                        "다시 시도"
                    },
                    {
                        ManualDownloadKey,
                        "수동 다운로드"
                    }
                }
            },
            {
                "pl",
                new Dictionary<string, string>
                {
                    {
                        BrandSetupKey,
                        "Konfiguracja :brand"
                    },
                    {
                        CancelKey,
                        "Anuluj"
                    },
                    {
                        ConfirmCancelKey,
                        "Czy na pewno chcesz anulować konfigurację?"
                    },
                    {
                        UrlErrorKey,
                        "Nie udało się otworzyć przeglądarki internetowej. Odwiedź :url."
                    },
                    {
                        ConnectionErrorKey,
                        "Konfiguracja :brand wymaga aktywnego połączenia z Internetem. Sprawdź swoje ustawienia."
                    },
                    {
                        RetryKey,
                        "Ponów próbę"
                    },
                    {
                        ManualDownloadKey,
                        "Pobierz ręcznie"
                    }
                }
            }
        };
        // Groups the chosen table and the English table so Translate can fall back without reading
        // Translations.
        LocalizationTables tables = default(LocalizationTables);
        tables.DefaultTranslations = Translations["en"];
        // TryGetValue writes null to ActiveTranslations when the language is not listed, for
        // example "it", so the next line replaces that null with the English table.
        if (!Translations.TryGetValue(GetUiLanguage(), out tables.ActiveTranslations))
        {
            tables.ActiveTranslations = tables.DefaultTranslations;
        }
        // Each field still holds its key at this point; for a German UI, CancelKey goes from
        // "cancel" to "Abbrechen".
        BrandSetupKey = Translate(BrandSetupKey, ref tables);
        CancelKey = Translate(CancelKey, ref tables);
        ConfirmCancelKey = Translate(ConfirmCancelKey, ref tables);
        UrlErrorKey = Translate(UrlErrorKey, ref tables);
        ConnectionErrorKey = Translate(ConnectionErrorKey, ref tables);
        RetryKey = Translate(RetryKey, ref tables);
        ManualDownloadKey = Translate(ManualDownloadKey, ref tables);
        // Releases the tables; every field has already been translated, so nothing reads
        // Translations after this.
        Translations = null;
    }

    /// <summary>
    /// Returns the two-letter ISO code of the current UI culture, such as "pt" for pt-BR or "zh"
    /// for both simplified and traditional Chinese. It returns "en" if reading the culture throws.
    /// The invariant culture yields "iv", which is not in the table and so ends up with English.
    /// </summary>
    internal static string GetUiLanguage()
    {
        try
        {
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        }
        catch (Exception)
        {
        }
        return "en";
    }

    /// <summary>
    /// Returns the active language's text for the key, or the English text when the active table
    /// lacks it. A key missing from English as well makes the indexer throw KeyNotFoundException
    /// inside the static constructor, which surfaces as a TypeInitializationException on first use
    /// of the class.
    /// </summary>
    private static string Translate(string key, ref LocalizationTables tables)
    {
        // With English active, both lookups hit the same table.
        if (!tables.ActiveTranslations.ContainsKey(key))
        {
            return tables.DefaultTranslations[key];
        }
        return tables.ActiveTranslations[key];
    }

    /// <summary>
    /// Passed by ref so both table references travel together through Translate without copying the
    /// struct.
    /// </summary>
    private struct LocalizationTables
    {
        public Dictionary<string, string> ActiveTranslations;
        public Dictionary<string, string> DefaultTranslations;
    }
}

/*
 * Keeps account, licence and app settings as named keys in two stores: the SPrefs store for email,
 * password, licence, device id, licence language, expiration, licence type, domain index and
 * restore scene, and Unity PlayerPrefs for quality, window size, bundles, environment and
 * languages. Most getters first write a default when the key is absent and then read it back, so
 * the first read also persists that default. Setters write straight through with no checks. A key
 * written in one store is invisible to the other, so each getter must read the same store its
 * setter writes.
 */
using LanteMex;
using UnityEngine;

/// <summary>
/// Class that manages all user information
/// stored in locally player prefs.
/// Email, password, license key
/// </summary>
public static class PlayerRegistry
{
    #region EMAIL
    /// <summary>
    /// Seeds an empty value on first read so the key exists from then on; the password and licence
    /// key getters below follow the same pattern.
    /// </summary>
    public static string GetEmail()
    {
        //Return Email of Local User        
        if (!SPrefs.HasKey("3DorgPlayerUserName"))
            SPrefs.SetString("3DorgPlayerUserName", "");
        return SPrefs.GetString("3DorgPlayerUserName");
    }

    //Emails register
    public static void SetEmail(string email)
    {
        SPrefs.SetString("3DorgPlayerUserName", email);
    }
    #endregion
    #region PASSWORD
    public static string GetPassword()
    {
        //Return Password of Local User        
        if (!SPrefs.HasKey("3DorgPlayerUserPass"))
            SPrefs.SetString("3DorgPlayerUserPass", "");
        return SPrefs.GetString("3DorgPlayerUserPass");
    }

    //Passwords
    public static void SetPassword(string password)
    {
        SPrefs.SetString("3DorgPlayerUserPass", password);
    }
    #endregion
    #region LICENSE KEY
    public static string GetLicense()
    {
        if (!SPrefs.HasKey("3DorgLicenceKey"))
            SPrefs.SetString("3DorgLicenceKey", "");
        return SPrefs.GetString("3DorgLicenceKey");
    }

    //License key
    public static void SetLicense(string license)
    {
        SPrefs.SetString("3DorgLicenceKey", license);
    }
    #endregion
    #region DEVICE UNIQUE ID
    /// <summary>
    /// The first call copies SystemInfo.deviceUniqueIdentifier into SPrefs; every later call
    /// returns that stored copy, so the id stays fixed even if the system value later differs.
    /// </summary>
    public static string GetDeviceUniqueIdentifier()
    {
        if (!SPrefs.HasKey("DeviceUniqueIdentifier"))
            SPrefs.SetString("DeviceUniqueIdentifier", SystemInfo.deviceUniqueIdentifier);
        return SPrefs.GetString("DeviceUniqueIdentifier");
    }
    #endregion
    #region QUALITY LEVEL

    /// <summary>
    /// On first use it returns 0 directly, the same value it just stored, instead of reading it
    /// back.
    /// </summary>
    public static int GetQualityLevel()
    {
        if (!PlayerPrefs.HasKey("Quality"))
        {
            PlayerPrefs.SetInt("Quality", 0);
            return 0;
        }
        return PlayerPrefs.GetInt("Quality");
    }

    public static void SetQualityLevel(int level)
    {
        PlayerPrefs.SetInt("Quality", level);
    }
    #endregion
    #region SCREEN SIZE

    /// <summary>
    /// Width and height are written together, but the getters below fall back to 1280 and 720
    /// independently when either key is missing.
    /// </summary>
    public static void SetScreenSize(int width, int height)
    {
        PlayerPrefs.SetInt("MinimizedWidth", width);
        PlayerPrefs.SetInt("MinimizedHeight", height);
    }

    public static int GetScreenWidth()
    {
        if (!PlayerPrefs.HasKey("MinimizedWidth"))
        {
            PlayerPrefs.SetInt("MinimizedWidth", 1280);
            return 1280;
        }
        return PlayerPrefs.GetInt("MinimizedWidth");
    }

    public static int GetScreenHeight()
    {
        if (!PlayerPrefs.HasKey("MinimizedHeight"))
        {
            PlayerPrefs.SetInt("MinimizedHeight", 720);
            return 720;
        }
        return PlayerPrefs.GetInt("MinimizedHeight");
    }
    #endregion
    #region BUNDLES

    /// <summary>
    /// Keys are built as "bundle_" plus the index text, so index "3" maps to bundle_3; because the
    /// index is a string, "3" and "03" are separate entries.
    /// </summary>
    public static void SetBundleHash(string bundleIndex, string hash)
    {
        PlayerPrefs.SetString("bundle_" + bundleIndex, hash);
    }
    public static string GetBundleHash(string bundleIndex)
    {
        if (!PlayerPrefs.HasKey("bundle_" + bundleIndex))
        {
            PlayerPrefs.GetString("bundle_" + bundleIndex, "");
            return "";
        }
        return PlayerPrefs.GetString("bundle_" + bundleIndex);
    }

    public static void SetBundlesCount(int count)
    {
        PlayerPrefs.SetInt("bundlecount", count);
    }
    public static int GetBundlesCount()
    {
        if (!PlayerPrefs.HasKey("bundlecount"))
        {
            PlayerPrefs.SetInt("bundlecount", 0);
            return 0;
        }
        return PlayerPrefs.GetInt("bundlecount");
    }

    /// <summary>
    /// Catalog version number
    /// </summary>
    /// <returns></returns>
    public static int GetBundlesBuildNumber()
    {
        // Seeds 0 when absent, so a fresh install reports build number 0.
        if (!PlayerPrefs.HasKey("addressables_build_number"))
        {
            PlayerPrefs.SetInt("addressables_build_number", 0);
            return 0;
        }
        return PlayerPrefs.GetInt("addressables_build_number");
    }
    #endregion
    #region LICENCE LANGUAGE

    public static void SetLicenceLanguage(string language)
    {
        SPrefs.SetString("LicenceLanguage", language);
    }
    public static string GetLicenceLanguage()
    {
        // Defaults to "EN" on first read.
        if (!SPrefs.HasKey("LicenceLanguage"))
            SPrefs.SetString("LicenceLanguage", "EN");
        return SPrefs.GetString("LicenceLanguage");
    }
    #endregion
    #region EXPIRATION DATE

    public static void ResetExpirationDate()
    {
        // Writes the same fixed default string that GetExpirationDate seeds and falls back to; all
        // three literals must stay identical for a reset to read back as the default.
        SPrefs.SetString("3DorgExpiredDate", "2020-1-1");
    }
    public static void SetExpirationDate(string date)
    {
        SPrefs.SetString("3DorgExpiredDate", date);
    }

    public static string GetExpirationDate()
    {
        if (!SPrefs.HasKey("3DorgExpiredDate"))
            SPrefs.SetString("3DorgExpiredDate", "2020-1-1");

        // A stored empty string also yields the default, so SetExpirationDate with an empty string
        // reads back the same as a reset, while the key itself keeps the empty value.
        if (string.IsNullOrEmpty(SPrefs.GetString("3DorgExpiredDate")))
            return "2020-1-1";

        return SPrefs.GetString("3DorgExpiredDate");
    }
    #endregion
    #region LICENSE TYPE
    public static void SetLicenseType(AppLicenceType appLicenceType)
    {
        // Four separate keys are written; GetLicenseType rebuilds the object from them in
        // constructor order licence, xrimagingpro, assetmanagment, examverse, which differs from
        // the write order here.
        SPrefs.SetString("licensetype", appLicenceType._Licence);
        SPrefs.SetInt("xrimagingpro", appLicenceType._Xrimagingpro);
        SPrefs.SetInt("assetmanagment", appLicenceType._Assetmanagment);
        SPrefs.SetString("examverse", appLicenceType._Examverse);
    }

    public static AppLicenceType GetLicenseType()
    {
        // Each key is seeded on its own, so a partly written set still yields a full object:
        // missing parts become "Guest", 0 for xrimagingpro, "no" for examverse and 0 for
        // assetmanagment.
        if (!SPrefs.HasKey("licensetype"))
            SPrefs.SetString("licensetype", "Guest");
        if (!SPrefs.HasKey("xrimagingpro"))
            SPrefs.SetInt("xrimagingpro", 0);
        if (!SPrefs.HasKey("examverse"))
            SPrefs.SetString("examverse", "no");
        if (!SPrefs.HasKey("assetmanagment"))
            SPrefs.SetInt("assetmanagment", 0);

        return new AppLicenceType(SPrefs.GetString("licensetype"), SPrefs.GetInt("xrimagingpro"), SPrefs.GetInt("assetmanagment"), SPrefs.GetString("examverse"));
    }
    #endregion
    #region ENVIRONMENT
    public static void SetEvironmentIndex(int index)
    {
        PlayerPrefs.SetInt("environment", index);
    }
    public static int GetEnvironmentIndex()
    {
        // The environment index lives in PlayerPrefs while the domain index below lives in SPrefs,
        // so clearing one store resets only one of them.
        if (!PlayerPrefs.HasKey("environment"))
            PlayerPrefs.SetInt("environment", 0);
        return PlayerPrefs.GetInt("environment");
    }
    #endregion
    #region DOMAIN INDEX

    public static int GetDomainIndex()
    {
        if (!SPrefs.HasKey("domain_index"))
            SPrefs.SetInt("domain_index", 0);
        return SPrefs.GetInt("domain_index");
    }

    public static void SetDomainIndex(int index)
    {
        SPrefs.SetInt("domain_index", index);
    }
    #endregion
    #region LANGUAGES
    public static void SetPrimaryLanguage(int languageindex)
    {
        PlayerPrefs.SetInt("PrimaryLanguage", languageindex);
    }
    public static int GetPrimaryLanguage()
    {
        if (!PlayerPrefs.HasKey("PrimaryLanguage"))
            PlayerPrefs.SetInt("PrimaryLanguage", 0);

        return PlayerPrefs.GetInt("PrimaryLanguage");
    }

    public static void SetSecondaryLanguage(int languageindex)
    {
        PlayerPrefs.SetInt("SecondaryLanguage", languageindex);
    }
    public static int GetSecondaryLanguage()
    {
        // Secondary defaults to index 1 while primary defaults to 0, so a fresh install starts
        // with two different languages, the same two that HasDownloadedLanguage treats as present.
        if (!PlayerPrefs.HasKey("SecondaryLanguage"))
            PlayerPrefs.SetInt("SecondaryLanguage", 1);

        return PlayerPrefs.GetInt("SecondaryLanguage");
    }

    public static void SetLanguageVersion(string languageindex, int languageversion)
    {
        PlayerPrefs.SetInt("LanguageVersion_" + languageindex, languageversion);
    }

    public static int GetLanguageVersion(string languageindex)
    {
        // Seeds version 0 for an unknown index, so after one call HasLanguageVersion returns true
        // for it; call HasLanguageVersion first when absence matters.
        if (!PlayerPrefs.HasKey("LanguageVersion_" + languageindex))
            PlayerPrefs.SetInt("LanguageVersion_" + languageindex, 0);

        return PlayerPrefs.GetInt("LanguageVersion_" + languageindex);
    }

    public static bool HasLanguageVersion(string languageindex)
    {
        if (PlayerPrefs.HasKey("LanguageVersion_" + languageindex))
            return true;

        return false;
    }

    /// <summary>
    /// Indices 0 and 1 count as downloaded even when never set: the first check stores their
    /// SelectedLanguage_ key, so later calls take the first branch. Any other index is true only
    /// after SetDownloadedLanguage.
    /// </summary>
    public static bool HasDownloadedLanguage(int index)
    {
        if (PlayerPrefs.HasKey("SelectedLanguage_" + index))
            return true;
        else if (index == 0 || index == 1)
        {
            SetDownloadedLanguage(index.ToString());
            return true;
        }
        return false;
    }

    public static void DeleteLanguage(string languageindex)
    {
        // Removes both the version and the download marker; for indices 0 and 1 the next
        // HasDownloadedLanguage call writes the marker again.
        PlayerPrefs.DeleteKey("LanguageVersion_" + languageindex);
        PlayerPrefs.DeleteKey("SelectedLanguage_" + languageindex);
    }

    public static void SetDownloadedLanguage(string languageindex)
    {
        // Stores the index text parsed as a 16-bit integer, e.g. "4" gives SelectedLanguage_4 = 4;
        // non-numeric text throws FormatException and values outside Int16 throw OverflowException
        // before anything is written. The text must match int.ToString output for
        // HasDownloadedLanguage to find the key.
        PlayerPrefs.SetInt("SelectedLanguage_" + languageindex, System.Convert.ToInt16(languageindex));
    }
    #endregion
    #region DICOM RESTORE SCENE

    //RESTORE SCENE
    public static void SetDicomRestoreScene(string RestoreSceneName)
    {
        SPrefs.SetString("DicomRestoreScene", RestoreSceneName);

    }

    public static string GetDicomRestoreScene()
    {
        if (!SPrefs.HasKey("DicomRestoreScene"))
            SPrefs.SetString("DicomRestoreScene", "");

        return SPrefs.GetString("DicomRestoreScene");
    }
    #endregion
}

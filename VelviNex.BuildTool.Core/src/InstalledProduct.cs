using System.Runtime.InteropServices;
using System.Text;

namespace VelviNex.BuildTool.Core;

/// <summary>
/// Provides information about an installed SSIS project deployment component.
/// </summary>
public static class InstalledProduct
{
    /// <summary>
    /// The upgrade code for the SSIS Data Tools Transformation Instrumentation component.
    /// </summary>
    public static readonly Guid DataTransformationToolUpgradeCode = new Guid("74d2bc92-eeca-4ad3-8565-39900ddd1993");
    /// <summary>
    /// The component Id for the SSIS Data Tools Transformation Instrumentation component.
    /// </summary>
    public static readonly Guid DataTransformationToolComponentId = new Guid("06aabf33-ebb5-92ce-ea55-6a9417aa8df6");

    /// <summary>
    /// Find the installed location for a specific MSI component.
    /// </summary>
    /// <param name="upgradeCode">The "UpgradeCode" under which the install is registered.</param>
    /// <param name="componentId">The component ID, as generated during the installation procedure.</param>
    /// <param name="executablePath">Optional. If specified, the executable path to append to the installation path before returning the value.</param>
    /// <returns>The installed path, including the inclusion of the <paramref name="executablePath"/> when specified.</returns>
    public static string? Find(Guid upgradeCode, Guid componentId, string? executablePath = null)
    {
        // Returns null when no related product installed on this machine provides a path.
        string? installationPath = NativeMethods.GetInstallationPath(upgradeCode, componentId);

        if (installationPath != null && executablePath != null)
        {
            // A path with an extension is taken as the component's key file, so the executable is
            // placed in that file's folder; otherwise the path is treated as a folder.
            if (Path.HasExtension(installationPath))
                installationPath = Path.Combine(Path.GetDirectoryName(installationPath)!, executablePath);
            else
                installationPath = Path.Combine(installationPath, executablePath);
        }

        return installationPath;
    }
}

/// <summary>
/// P/Invoke wrappers over the Windows Installer API in msi.dll.
/// </summary>
internal static class NativeMethods
{
    public enum INSTALLSTATE
    {
        INSTALLSTATE_NOTUSED = -7,  // component disabled
        INSTALLSTATE_BADCONFIG = -6,  // configuration data corrupt
        INSTALLSTATE_INCOMPLETE = -5,  // installation suspended or in progress
        INSTALLSTATE_SOURCEABSENT = -4,  // run from source, source is unavailable
        INSTALLSTATE_MOREDATA = -3,  // return buffer overflow
        INSTALLSTATE_INVALIDARG = -2,  // invalid function argument
        INSTALLSTATE_UNKNOWN = -1,  // unrecognized product or feature
        INSTALLSTATE_BROKEN = 0,  // broken
        INSTALLSTATE_ADVERTISED = 1,  // advertised feature
        /// <summary>
        /// REMOVED and ADVERTISED share the value 1, so they cannot be told apart in a result.
        /// </summary>
        INSTALLSTATE_REMOVED = 1,  // component being removed (action state, not settable)
        INSTALLSTATE_ABSENT = 2,  // uninstalled (or action state absent but clients remain)
        INSTALLSTATE_LOCAL = 3,  // installed on local drive
        INSTALLSTATE_SOURCE = 4,  // run from source, CD or net
        INSTALLSTATE_DEFAULT = 5,  // use default, local or source
    }

    [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern int MsiGetProductInfo(string? szProduct,
        string? szAttribute, [Out] StringBuilder? lpValueBuf, ref int pcchValueBuf);

    [DllImport("msi.dll", CharSet = CharSet.Unicode)]
    public static extern INSTALLSTATE MsiGetComponentPath(string szProduct,
        string szComponent, [Out] StringBuilder? lpPathBuf, ref int pcchBuf);

    [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern int MsiEnumRelatedProducts(string? lpUpgradeCode,
        int dwReserved, int iProductIndex, [Out] StringBuilder? lpProductBuf);

    public static IEnumerable<Guid> EnumerateRelatedProducts(Guid upgradeCode)
    {
        string upgradeCodeString = upgradeCode.ToString("B");
        int productIndex = 0;
        // 39 characters hold a braced GUID of 38 plus the terminator.
        StringBuilder result = new StringBuilder(39);

        // A nonzero return, including the one for no more items, ends the enumeration; the index
        // is raised after each call.
        while (MsiEnumRelatedProducts(upgradeCodeString, 0, productIndex++, result) == 0)
            yield return new Guid(result.ToString());
    }

    public static bool IsProductInstalled(Guid productCode)
    {
        // An InstallDate value is used as the sign that the product is installed.
        return GetProductInfo(productCode, "InstallDate") != null;
    }

    public static string? GetProductInfo(Guid productCode, string attributeName)
    {
        // On input bufferSize is the capacity; on return it holds the length of the value, which
        // is used to cut the string.
        int bufferSize = 512;
        StringBuilder value = new StringBuilder(bufferSize);
        // Any nonzero status, such as an unknown product or a buffer that is too small, is
        // reported as null.
        if (MsiGetProductInfo(productCode.ToString("B"),
                attributeName, value, ref bufferSize) != 0)
            return null;

        return value.ToString(0, bufferSize);
    }
    
    public static string? GetComponentKeyPath(Guid productCode, Guid componentId)
    {
        int bufferSize = 512;
        StringBuilder value = new StringBuilder(bufferSize);
        // Only a component installed on the local drive gives a path; run-from-source and other
        // states give null.
        if (MsiGetComponentPath(productCode.ToString("B"), componentId.ToString("B"),
                value, ref bufferSize) != INSTALLSTATE.INSTALLSTATE_LOCAL)
            return null;

        return value.ToString(0, bufferSize);
    }

    public static string? GetInstallationPath(Guid upgradeCode, Guid componentId)
    {
        // Products come in enumeration order and the first one installed wins; InstallLocation is
        // preferred over the component's key path.
        foreach (Guid productCode in EnumerateRelatedProducts(upgradeCode))
        {
            if (IsProductInstalled(productCode))
            {
                string? installLocation = GetProductInfo(productCode, "InstallLocation");
                if (!string.IsNullOrEmpty(installLocation))
                    return installLocation;
                
                string? componentPath = GetComponentKeyPath(productCode, componentId);
                if (!string.IsNullOrEmpty(componentPath))
                    return componentPath;
            }
        }

        return null;
    }
    
}

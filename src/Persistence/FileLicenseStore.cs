/*
 * Reads and writes the license text as the whole content of Torteza\info.dat under roaming
 * application data. IsDataExist checks only that the file exists, so an empty file counts as data.
 * GetLicenseData throws when the file or its folder is missing, so callers check IsDataExist
 * first.
 */
using System;
using System.IO;
using Torteza.License;

namespace Torteza.Persistence;

public class FileLicenseStore : IFileLicenseStore
{
    private const string FilePath = "Torteza\\info.dat";
    private static readonly string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
    private static readonly string FullFilePath = Path.Combine(AppDataPath, FilePath);

    public string GetLicenseData()
    {
        return File.ReadAllText(FullFilePath);
    }

    public void StoreLicenseData(string data)
    {
        string infoDir = Path.GetDirectoryName(FullFilePath);
        if (!Directory.Exists(infoDir))
        {
            Directory.CreateDirectory(infoDir ?? throw new InvalidOperationException("Unable create directory"));
        }
        File.WriteAllText(FullFilePath, data);
    }

    public bool IsDataExist()
    {
        return File.Exists(FullFilePath);
    }
}

/*
 * File system helpers. Loading returns an empty array for a missing file or any read error, and
 * the error is logged. Saving creates the parent directory first, and Delete handles both files
 * and whole directory trees. NormalizePath unifies separators and collapses repeated ones.
 * ClearDirectory uses it on full paths to wipe a directory while sparing one file or folder and
 * the folders leading to it.
 */
using System;
using System.IO;
using UnityEngine;

public static class FileUtils
{
    public static byte[] LoadBytesFromFile(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                return File.ReadAllBytes(path);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        return new byte[0];
    }

    public static void SaveToFile(string path, byte[] bytes)
    {
        string directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
        // A null array writes an empty file.
        File.WriteAllBytes(path, bytes ?? new byte[0]);
    }

    public static bool Exist(string path)
    {
        return File.Exists(path) || Directory.Exists(path);
    }

    public static void Delete(string path)
    {
        if (File.Exists(path))
        {
            File.Delete(path);
        }
        else if (Directory.Exists(path))
        {
            Directory.Delete(path, true);
        }
    }

    public static string NormalizePath(string path, bool forwardSlashes)
    {
        if (string.IsNullOrEmpty(path))
        {
            return path;
        }
        char separator = forwardSlashes ? '/' : Path.DirectorySeparatorChar;
        string result = path.Replace('\\', separator).Replace('/', separator);
        string doubleSeparator = new string(separator, 2);
        // The search starts at index 1 and the first character is kept aside, so a leading double
        // separator survives: \\host\a with forward slashes becomes //host/a. The loop repeats
        // because one Replace pass turns a///b only into a//b.
        while (result.IndexOf(doubleSeparator, 1, StringComparison.Ordinal) > 0)
        {
            result = result.Substring(0, 1) + result.Substring(1).Replace(doubleSeparator, separator.ToString());
        }
        return result;
    }

    public static void ClearDirectory(string directory, string keepPath)
    {
        if (!Directory.Exists(directory))
        {
            return;
        }
        // The trailing slash is trimmed so the path compares equal to the directory paths built
        // below.
        string keep = string.IsNullOrEmpty(keepPath) ? null : NormalizePath(Path.GetFullPath(keepPath), true).TrimEnd('/');
        foreach (string file in Directory.GetFiles(directory))
        {
            if (keep == null || NormalizePath(Path.GetFullPath(file), true) != keep)
            {
                File.Delete(file);
            }
        }
        foreach (string subDirectory in Directory.GetDirectories(directory))
        {
            string fullPath = NormalizePath(Path.GetFullPath(subDirectory), true).TrimEnd('/');
            if (keep == null)
            {
                Directory.Delete(subDirectory, true);
            }
            else if (fullPath == keep)
            {
                continue;
            }
            else if (keep.StartsWith(fullPath + "/", StringComparison.Ordinal))
            {
                ClearDirectory(subDirectory, keepPath);
            }
            else
            {
                Directory.Delete(subDirectory, true);
            }
        }
    }
}

/*
 * Declares combinable catalog-number parsing options and the signature shared by catalog parse
 * functions.
 */
using System;

namespace Zalsabex.Metadata;

/// <summary>
/// Each value is a distinct bit, so options combine, e.g. AllowAlpha | AllowRoman = 3.
/// </summary>
[Flags]
public enum CatalogParseFlags
{
    None = 0,
    AllowAlpha = 1,
    AllowRoman = 2,
    AllowNo_X = 4,
    Hoboken = 8,
    AllowNoSpaceAlpha = 16,
    SlashFirst = 32,
}

public delegate bool CatalogParseFunction(CatalogParseEnv env, char[] cs);

/*
 * Declares obsolete Android enums for a plus button, camera capture, activity result codes, months
 * and license check results.
 */
using System;

[Obsolete]
public enum AN_PlusBtnAnnotation
{
    ANNOTATION_NONE,
    ANNOTATION_BUBBLE,
    ANNOTATION_INLINE
}

[Obsolete]
public enum AN_PlusBtnSize
{
    SIZE_SMALL,
    SIZE_MEDIUM,
    SIZE_TALL,
    SIZE_STANDARD
}

[Obsolete]
public enum AN_CameraCaptureType
{
    Thumbnail,
    FullSizePhoto
}

[Obsolete]
public enum AdroidActivityResultCodes
{
    /// <summary>
    /// RESULT_OK is pinned to -1, so RESULT_CANCELED takes 0 and RESULT_FIRST_USER takes 1.
    /// </summary>
    RESULT_OK = -1,
    RESULT_CANCELED,
    RESULT_FIRST_USER
}

[Obsolete]
public enum AndroidMonth
{
    /// <summary>
    /// JANUARY is 0, so each value is one less than the calendar month number; DECEMBER is 11.
    /// </summary>
    JANUARY,
    FEBRUARY,
    MARCH,
    APRIL,
    MAY,
    JUNE,
    JULY,
    AUGUST,
    SEPTEMBER,
    OCTOBER,
    NOVEMBER,
    DECEMBER
}

[Obsolete]
public enum AN_LicenseRequestResult
{
    RESULT_LICENSED,
    RESULT_RETRY,
    RESULT_NOT_LICENSED,
    ERROR_CHECK_IN_PROGRESS,
    ERROR_INVALID_PACKAGE_NAME,
    ERROR_INVALID_PUBLIC_KEY,
    ERROR_MISSING_PERMISSION,
    ERROR_NON_MATCHING_UID,
    ERROR_NOT_MARKET_MANAGED,
    ERROR_UNKNOWN
}

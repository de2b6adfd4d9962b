/*
 * Defines a two-value update mode; Normal, being zero, is the default.
 */
namespace BelviRex;

public enum UpdateMode { Normal, Repair }

/*
 * Declares enums naming JSON container kinds and text output modes.
 */
using System;

namespace SimpleJSON
{
    public enum JSONContainerType { Array, Object }
    public enum JSONTextMode { Compact, Indent }
}

/*
 * A mutable struct that pairs a reflected member with a flag telling field from property and the
 * member's Type; a default instance holds nulls and IsField false.
 */
using System;
using System.Reflection;

namespace Calmenia.BookEngine.ChalkBox.LitJson {
    internal struct PropertyMetadata {
        public MemberInfo Info;
        public bool       IsField;
        public Type       Type;
    }
}

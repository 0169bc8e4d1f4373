/*
 * A struct holding a reflected MemberInfo, a field-or-property flag and the member Type; by
 * default these are null, false and null.
 */
using System;
using System.Reflection;

namespace Calmenia.BookEngine.CrazyHairDay.LitJson {
    internal struct PropertyMetadata {
        public MemberInfo Info;
        public bool       IsField;
        public Type       Type;
    }
}

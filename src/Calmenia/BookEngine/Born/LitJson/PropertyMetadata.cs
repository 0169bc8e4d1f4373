/*
 * Reflection record for one member: its MemberInfo, field-or-property flag and type.
 */
using System.Reflection;

namespace Calmenia.BookEngine.Born.LitJson
{
	internal struct PropertyMetadata
	{
		public MemberInfo Info;
		public bool IsField;
		public System.Type Type;
	}

}

using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace RemediationCommon
{
	[GeneratedCodeAttribute("xsd", "4.0.30319.33440")]
	[Serializable]
	[XmlTypeAttribute(AnonymousType = true, Namespace = "http://schema.checkpoint.com/policy/v1/")]
	public enum EFRPolicyRemediationPolicyEntryListType
	{
		File,

		Folder,

		SHA1,

		MD5,

		Certificate,

		FileExtension,
	}
}

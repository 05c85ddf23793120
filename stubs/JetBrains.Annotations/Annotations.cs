// Stand-in for the vendor's JetBrains.Annotations package: the code-analysis attributes the files
// carry. They have no run-time behaviour.
using System;

namespace JetBrains.Annotations
{
  [AttributeUsage(AttributeTargets.All)] public sealed class NotNullAttribute : Attribute { }
  [AttributeUsage(AttributeTargets.All)] public sealed class CanBeNullAttribute : Attribute { }
  [AttributeUsage(AttributeTargets.All)] public sealed class ItemNotNullAttribute : Attribute { }

  [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Delegate)]
  public sealed class StringFormatMethodAttribute : Attribute
  {
    /// <summary>
    /// Drops the name, unlike the package's attribute, which keeps it as FormatParameterName.
    /// </summary>
    public StringFormatMethodAttribute(string formatParameterName) { }
  }

  [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
  public sealed class ContractAnnotationAttribute : Attribute
  {
    public ContractAnnotationAttribute(string contract) { }
  }
}

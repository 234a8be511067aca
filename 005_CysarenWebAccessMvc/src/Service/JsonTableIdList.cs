namespace Cysaren.WebAccessMvc.Service {
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// This class represents any json storage that will be used to transmit id lists.
    /// </summary>
    [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses",
        Justification = "This is wrong. An instance will be made during deserialization.")]
    public class JsonTableIdList {
        /// <summary>
        /// This property gives access to the underlying list of ids.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly",
            Justification = "Need setter for serialization purposes")]
        public System.Collections.Generic.IList<Int64> Ids { get; set; }
    } // end class
} // end ns

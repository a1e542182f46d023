namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.Data
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Type signature used to compare dynamic types at runtime
    /// </summary>
    public class TypeSignature : global::System.IEquatable<TypeSignature>
    {
        /// <summary>
        /// HashCode value
        /// </summary>
        private readonly int _hashCode;

        /// <summary>
        /// Initializes a new instance of the TypeSignature class
        /// </summary>
        /// <param name="columns">DataColumn information</param>
        public TypeSignature(IEnumerable<DataColumn> columns)
        {
            // An empty column list gives a hash of 0.
            this._hashCode = 0;
            foreach (DataColumn p in columns.OrderBy(p => p.ColumnName))
            {
                // XOR makes the result independent of column order. A column listed twice cancels
                // itself out, so {A:int} and {A:int, B:string, B:string} hash the same. A null
                // ColumnName or DataType throws here.
                this._hashCode ^= unchecked((p.ColumnName.GetHashCode() * 397) + p.DataType.GetHashCode());
            }
        }

        /// <summary>
        /// Determines whether the specified System.Object is equal to the current TypeSignature
        /// </summary>
        /// <param name="obj">The System.Object to compare with the current TypeSignature</param>
        /// <returns>Patterns comparision value</returns>
        public override bool Equals(object obj)
        {
            return obj is TypeSignature && this.Equals((TypeSignature)obj);
        }

        /// <summary>
        /// Indicates whether the current TypeSignature is equal to another TypeSignature
        /// </summary>
        /// <param name="other">TypeSignature instance</param>
        /// <returns>Comparison value</returns>
        public bool Equals(TypeSignature other)
        {
            // Only the hashes are compared, so different column sets whose hashes collide count as
            // equal. other must not be null.
            return this._hashCode.Equals(other._hashCode);
        }

        /// <summary>
        /// Returns the hash code for this instance
        /// </summary>
        /// <returns>Hashcode value</returns>
        public override int GetHashCode()
        {
            return this._hashCode;
        }
    }
}

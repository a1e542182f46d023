using System.Threading;

namespace Tellevex.ActiveTrader.PlatformIndependent.Microsoft.BusinessObjects
{
    using System;

    /// <summary>
    /// Read places a full fence after the load and Write places one before the store. This gives
    /// acquire and release ordering on the runtime that has no built-in Volatile class.
    /// </summary>
    public static class Volatile
    {
        /// <summary>
        /// One shared lock guards every generic Read and Write. All generic callers contend on it,
        /// and it orders them only with respect to each other.
        /// </summary>
        private static object _lock = new Object();

        #region Reads

        /// <summary>
        /// Reads the specified location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <returns></returns>
        public static Boolean Read(ref Boolean location)
        {
            // The fence after the read stops later memory accesses from moving ahead of this load.
            var boolean = location;
            Thread.MemoryBarrier();
            return boolean;
        }

        /// <summary>
        /// Reads the specified location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <returns></returns>
        public static Byte Read(ref Byte location)
        {
            var @byte = location;
            Thread.MemoryBarrier();
            return @byte;
        }

        /// <summary>
        /// Reads the specified location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <returns></returns>
        public static Double Read(ref Double location)
        {
            // Double is routed through the locked generic path so that a 64-bit value is never
            // read half-written on a 32-bit process.
            return Read<Double>(ref location);
        }

        /// <summary>
        /// Reads the specified location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <returns></returns>
        public static Int16 Read(ref Int16 location)
        {
            var int16 = location;
            Thread.MemoryBarrier();
            return int16;
        }

        /// <summary>
        /// Reads the specified location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <returns></returns>
        public static Int32 Read(ref Int32 location)
        {
            var int32 = location;
            Thread.MemoryBarrier();
            return int32;
        }

        /// <summary>
        /// Reads the specified location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <returns></returns>
        public static Int64 Read(ref Int64 location)
        {
            // Comparing with 0 and swapping 0 leaves the value unchanged and returns it
            // atomically, since a plain 64-bit load can tear on a 32-bit process.
            return Interlocked.CompareExchange(ref location, 0, 0);
        }

        /// <summary>
        /// Reads the specified location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <returns></returns>
        public static IntPtr Read(ref IntPtr location)
        {
            var ptr = location;
            Thread.MemoryBarrier();
            return ptr;
        }

        /// <summary>
        /// Reads the specified location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <returns></returns>
        public static SByte Read(ref SByte location)
        {
            var sByte = location;
            Thread.MemoryBarrier();
            return sByte;
        }

        /// <summary>
        /// Reads the specified location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <returns></returns>
        public static Single Read(ref Single location)
        {
            var single = location;
            Thread.MemoryBarrier();
            return single;
            
        }

        /// <summary>
        /// Reads the specified location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <returns></returns>
        public static UInt16 Read(ref UInt16 location)
        {
            var uint16 = location;
            Thread.MemoryBarrier();
            return uint16;
        }

        /// <summary>
        /// Reads the specified location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <returns></returns>
        public static UInt32 Read(ref UInt32 location)
        {
            var uint32 = location;
            Thread.MemoryBarrier();
            return uint32;
        }

        /// <summary>
        /// Reads the specified location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <returns></returns>
        public static UIntPtr Read(ref UIntPtr location)
        {
            var uptr = location;
            Thread.MemoryBarrier();
            return uptr;
        }

        /// <summary>
        /// Reads the specified location.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="location">The location.</param>
        /// <returns></returns>
        public static T Read<T>(ref T location)
        {
            // Not truly Volatile T statements

            T output;
            // The lock makes the copy atomic only relative to writers that also use Write<T>.
            // Plain assignments elsewhere are not excluded.
            lock (_lock)
            {
                output = location;
            }

            return output;
        }

        #endregion

        #region Writes

        /// <summary>
        /// Writes the specified location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="value">if set to <c>true</c> [value].</param>
        public static void Write(ref Boolean location, Boolean value)
        {
            // The fence before the store keeps earlier writes from being seen after this one.
            Thread.MemoryBarrier();
            location = value;
        }

        /// <summary>
        /// Writes the specified location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="value">The value.</param>
        public static void Write(ref Byte location, Byte value)
        {
            Thread.MemoryBarrier();
            location = value;
        }

        /// <summary>
        /// Writes the specified location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="value">The value.</param>
        public static void Write(ref Double location, Double value)
        {
            // Double uses the locked path so the paired Read<Double> never observes a torn value.
            Write<Double>(ref location, value);
        }

        /// <summary>
        /// Writes the specified location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="value">The value.</param>
        public static void Write(ref Int16 location, Int16 value)
        {
            Thread.MemoryBarrier();
            location = value;
        }

        /// <summary>
        /// Writes the specified location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="value">The value.</param>
        public static void Write(ref Int32 location, Int32 value)
        {
            Thread.MemoryBarrier();
            location = value;
        }

        /// <summary>
        /// Writes the specified location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="value">The value.</param>
        public static void Write(ref Int64 location, Int64 value)
        {
            // Exchange stores all 64 bits atomically and acts as a full fence; the previous value
            // is discarded.
            Interlocked.Exchange(ref location, value);
           
        }

        /// <summary>
        /// Writes the specified location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="value">The value.</param>
        public static void Write(ref IntPtr location, IntPtr value)
        {
            Thread.MemoryBarrier();
            location = value;
        }

        /// <summary>
        /// Writes the specified location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="value">The value.</param>
        public static void Write(ref SByte location, SByte value)
        {
            Thread.MemoryBarrier();
            location = value;
        }

        /// <summary>
        /// Writes the specified location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="value">The value.</param>
        public static void Write(ref Single location, Single value)
        {
            Thread.MemoryBarrier();
            location = value;
        }

        /// <summary>
        /// Writes the specified location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="value">The value.</param>
        public static void Write(ref UInt16 location, UInt16 value)
        {
            Thread.MemoryBarrier();
            location = value;
        }

        /// <summary>
        /// Writes the specified location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="value">The value.</param>
        public static void Write(ref UInt32 location, UInt32 value)
        {
            Thread.MemoryBarrier();
            location = value;
        }

        /// <summary>
        /// Writes the specified location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="value">The value.</param>
        public static void Write(ref UIntPtr location, UIntPtr value)
        {
            Thread.MemoryBarrier();
            location = value;
        } 

        /// <summary>
        /// Writes the specified location.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="location">The location.</param>
        /// <param name="value">The value.</param>
        public static void Write<T>(ref T location, T value)
        {
            // The assignment is atomic only with respect to Read<T> and other Write<T> calls on
            // the same lock.
            lock (_lock)
            {
                location = value;
            }
        }
        #endregion
    }

}

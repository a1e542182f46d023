using System;
using System.Collections.Generic;

namespace Tellevex.Ralrivik.Commons.Services.TLA {
    /// <summary>
    /// Results and failures come back only through the callbacks passed to GetTLAData, so callers
    /// must not expect a return value.
    /// </summary>
    public interface ITLAService {

        /// <summary>
        /// Makes an asynchronous call to the TLA endpoint with the given parameters.
        /// Products can take parameters beyond what are called out here and
        /// it would require further investigation to determine the implications
        /// of adding more parameters.
        /// You may want to create a synchronous implementation for your tests
        /// or you can use one of our default implementations.
        /// </summary>
        void GetTLAData(TLARequest requst,
            Action<List<TaxLot>> onCompleted,
            Action<TLAError> onError);
    }
}

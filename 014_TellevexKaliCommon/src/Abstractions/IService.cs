/*
 * Service contract that executes a Request typed by its parameter and result types.
 */
namespace Tellevex.Kali.Common.Abstractions {
    public interface IService<Params, Result> {
        void Execute(Request<Params, Result> request);
    }
}

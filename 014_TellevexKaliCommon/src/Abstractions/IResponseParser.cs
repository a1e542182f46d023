/*
 * Turns a response of one type into parsed data of another type.
 */
namespace Tellevex.Kali.Common.Abstractions {
    public interface IResponseParser<ResponseType, ParsedData> {
        ParsedData ParseResponse(ResponseType data);
    }
}

/*
 * Kinds of security identifier a request may name; TLARequest defaults to CUSIP.
 */
namespace Tellevex.Ralrivik.Commons.Services.TLA {
    public enum TLASecurityType {
        CUSIP, FTS, SASFN, FISFN, Sec
    }
}

// Stand-in for the SecureRemotePassword package (not served here): hash over the concatenation of
// values (string as UTF-8 bytes, SrpInteger as big-endian bytes); the digest is a non-negative SrpInteger.
namespace SecureRemotePassword;

public delegate SrpInteger SrpHash(params object[] values);

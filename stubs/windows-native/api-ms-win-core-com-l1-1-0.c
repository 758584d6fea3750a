/* Stand-in for api-ms-win-core-com-l1-1-0.dll (COM) on Linux: the MTA usage entries the WinRT
   runtime calls before it looks up an activation factory, and again when that module object is
   finalized. There is no COM here: the increment answers E_NOTIMPL and the decrement has nothing
   to release. */
int CoIncrementMTAUsage(void **cookie) { if (cookie) *cookie = 0; return (int)0x80004001; }
int CoDecrementMTAUsage(void *cookie) { (void)cookie; return 0; }

/* Stand-in for api-ms-win-core-com-l1-1-0.dll on Linux: the MTA usage entries the C#/WinRT
   runtime calls when a path reaches a WinRT class and when that module is finalized. They hand
   out and take back an empty cookie; activation itself still fails here. */
int CoIncrementMTAUsage(void **cookie) { if (cookie) *cookie = 0; return 0; }
int CoDecrementMTAUsage(void *cookie) { (void)cookie; return 0; }

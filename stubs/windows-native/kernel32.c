/* Stand-in for kernel32.dll on Linux: the entries the program P/Invokes on the paths tests take.
   GetCurrentPackageFullName answers APPMODEL_ERROR_NO_PACKAGE (15700): the program runs unpackaged. */
int GetCurrentPackageFullName(unsigned int *length, void *name) { (void)name; if (length) *length = 0; return 15700; }

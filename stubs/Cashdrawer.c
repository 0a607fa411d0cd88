/*
 * Stand-in for the drawer vendor's native Cashdrawer.dll (Hisense Sektor drawer),
 * which drives a device and can't be had here. It holds just the two functions that
 * Program calls, and reports each call and its argument on stderr.
 * Built to libCashdrawer.so, which Mono loads for DllImport("Cashdrawer.dll").
 */
#include <stdio.h>

void HSInitCashDrawer(int iType)
{
    fprintf(stderr, "HSInitCashDrawer(%d)\n", iType);
}

void HSOpenCashDrawer(int iType)
{
    fprintf(stderr, "HSOpenCashDrawer(%d)\n", iType);
}

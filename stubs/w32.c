/* 代替ライブラリ (stand-in): Windows の kernel32.dll の GetTickCount と msvcrt.dll の rand の代わり。
   Mono で SimpleRT を動かすためのもので、App.config の dllmap が両 DLL をここへ向ける。 */
#include <stdint.h>
#include <stdlib.h>
#include <time.h>

/* 単調時計のミリ秒 (32 ビットで一周) */
uint32_t GetTickCount(void)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	return (uint32_t)((uint64_t)ts.tv_sec * 1000u + (uint64_t)ts.tv_nsec / 1000000u);
}

/* 0..32767 の擬似乱数 (uni() が前提とする範囲) */
int rand(void)
{
	return (int)(random() >> 16);
}

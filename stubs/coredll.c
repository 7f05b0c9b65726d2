/* Stand-in for the phone's coredll.dll: prints the SendMessage call that Apply broadcasts. */
#include <stdio.h>

int SendMessage(void *hWnd, unsigned int msg, int wParam, int lParam)
{
	printf("SendMessage %p 0x%x 0x%x %d\n", hWnd, msg, wParam, lParam);
	fflush(stdout);
	return 0;
}

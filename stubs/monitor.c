/* Stand-in for the update monitor, a separate program not held here: prints the folder it started in, then runs until killed. */
#include <stdio.h>
#include <unistd.h>

int main(void)
{
    char dir[4096];
    printf("%s\n", getcwd(dir, sizeof dir));
    fflush(stdout);
    for (;;)
        pause();
}

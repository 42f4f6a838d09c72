/* Stand-in for the web page that hosts the WebGL build: it answers where the page's parent is.
   The parent location comes from the PARENT_LOCATION setting (environment variable). */
#include <stdlib.h>
#include <string.h>

/* Index of the publisher's site in the parent location, -1 when absent or unset. */
int CheckParentLocation(void)
{
    const char *location = getenv("PARENT_LOCATION");
    const char *found = location ? strstr(location, "games.example") : NULL;
    return found ? (int)(found - location) : -1;
}

/*
 * Stand-in for Windows' ole32, for running Toolbox.exe under Mono off Windows.
 * It holds only CoRegisterMessageFilter, the one COM call the program makes:
 * it keeps the new filter and hands back the one registered before, which the
 * caller now owns. On Windows the real ole32 is used and this is not built.
 */
#include <stddef.h>

typedef struct Unknown Unknown;

struct UnknownVtbl {
	long (*QueryInterface)(Unknown *self, const void *iid, void **object);
	unsigned long (*AddRef)(Unknown *self);
	unsigned long (*Release)(Unknown *self);
};

struct Unknown {
	const struct UnknownVtbl *vtbl;
};

static Unknown *registered;

long CoRegisterMessageFilter(Unknown *newFilter, Unknown **oldFilter)
{
	if (newFilter != NULL)
		newFilter->vtbl->AddRef(newFilter);
	if (oldFilter != NULL)
		*oldFilter = registered;
	else if (registered != NULL)
		registered->vtbl->Release(registered);
	registered = newFilter;
	return 0; /* S_OK */
}

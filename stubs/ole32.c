/*
 * Stand-in for Windows' COM library (ole32.dll), which does not exist off Windows. It holds the
 * one function that VSToolBox calls, CoRegisterMessageFilter, built into libole32.so beside
 * VSToolBox.exe so that Mono finds it in place of ole32.dll.
 */
#include <stddef.h>

/* Every COM interface starts with IUnknown's three methods. */
typedef struct Unknown Unknown;
typedef struct
{
	long (*QueryInterface)(Unknown *self, const void *iid, void **object);
	unsigned long (*AddRef)(Unknown *self);
	unsigned long (*Release)(Unknown *self);
} UnknownVtbl;
struct Unknown
{
	const UnknownVtbl *vtbl;
};

/* As in COM, each thread has its own message filter. */
static __thread Unknown *current;

/*
 * Keeps newFilter as this thread's message filter, taking a reference to it; null revokes. The
 * filter registered before is handed back through oldFilter with its reference, or released when
 * the caller does not ask for it. Returns S_OK.
 */
long CoRegisterMessageFilter(Unknown *newFilter, Unknown **oldFilter)
{
	Unknown *previous = current;
	if (newFilter != NULL)
		newFilter->vtbl->AddRef(newFilter);
	current = newFilter;
	if (oldFilter != NULL)
		*oldFilter = previous;
	else if (previous != NULL)
		previous->vtbl->Release(previous);
	return 0;
}

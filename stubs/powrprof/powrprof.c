/* Stand-in for the Windows power API: Powrprof.dll PowerRegisterSuspendResumeNotification /
 * PowerUnregisterSuspendResumeNotification and kernel32 SetThreadExecutionState, built as
 * libpowrprof.so and mapped for Mono by dllmap entries. It keeps the registered callbacks and the
 * execution state; PowerDeliverNotification(type) hands a suspend or resume notification
 * (PBT_APMSUSPEND 4, PBT_APMRESUMEAUTOMATIC 0x12, ...) to every registered callback, as Windows would. */
#include <stdint.h>
#include <stddef.h>
#include <pthread.h>

#define DEVICE_NOTIFY_CALLBACK 2
#define ERROR_INVALID_PARAMETER 87
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ES_CONTINUOUS 0x80000000u
#define MAX_REGISTRATIONS 64

typedef uint32_t (*device_notify_callback)(void *context, uint32_t type, void *setting);

typedef struct {
    device_notify_callback callback;
    void *context;
} subscribe_parameters;

static subscribe_parameters registrations[MAX_REGISTRATIONS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static uint32_t execution_state = ES_CONTINUOUS;

uint32_t PowerRegisterSuspendResumeNotification(uint32_t flags, void *recipient, void **handle)
{
    if (flags != DEVICE_NOTIFY_CALLBACK || recipient == NULL || handle == NULL)
        return ERROR_INVALID_PARAMETER;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_REGISTRATIONS; i++) {
        if (registrations[i].callback == NULL) {
            registrations[i] = *(subscribe_parameters *)recipient;
            *handle = &registrations[i];
            pthread_mutex_unlock(&lock);
            return 0;
        }
    }
    pthread_mutex_unlock(&lock);
    return ERROR_NOT_ENOUGH_MEMORY;
}

uint32_t PowerUnregisterSuspendResumeNotification(void *handle)
{
    subscribe_parameters *registration = handle;
    if (registration < registrations || registration >= registrations + MAX_REGISTRATIONS)
        return ERROR_INVALID_PARAMETER;
    pthread_mutex_lock(&lock);
    registration->callback = NULL;
    registration->context = NULL;
    pthread_mutex_unlock(&lock);
    return 0;
}

/* Returns the previous state; a state without ES_CONTINUOUS lasts only for the call, so is not kept. */
uint32_t SetThreadExecutionState(uint32_t flags)
{
    pthread_mutex_lock(&lock);
    uint32_t previous = execution_state;
    if (flags & ES_CONTINUOUS)
        execution_state = flags;
    pthread_mutex_unlock(&lock);
    return previous;
}

/* Delivers the notification to each registered callback; returns how many got it. */
int PowerDeliverNotification(uint32_t type)
{
    subscribe_parameters current[MAX_REGISTRATIONS];
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_REGISTRATIONS; i++)
        current[i] = registrations[i];
    pthread_mutex_unlock(&lock);
    int delivered = 0;
    for (int i = 0; i < MAX_REGISTRATIONS; i++) {
        if (current[i].callback != NULL) {
            current[i].callback(current[i].context, type, NULL);
            delivered++;
        }
    }
    return delivered;
}

/* Stand-in for the Windows power API: Powrprof.dll PowerRegisterSuspendResumeNotification /
 * PowerUnregisterSuspendResumeNotification and kernel32 SetThreadExecutionState, built as
 * libpowrprof.so and mapped for Mono by dllmap entries. It keeps the registered callbacks and each
 * thread's execution state (which ends with the thread, as on Windows); PowerDeliverNotification(type)
 * hands a suspend or resume notification (PBT_APMSUSPEND 4, PBT_APMRESUMEAUTOMATIC 0x12, ...) to every
 * registered callback, as Windows would, and PowerSystemRequiredThreads() tells how many threads keep
 * the system awake (ES_SYSTEM_REQUIRED with ES_CONTINUOUS). */
#include <stdint.h>
#include <stddef.h>
#include <pthread.h>

#define DEVICE_NOTIFY_CALLBACK 2
#define ERROR_INVALID_PARAMETER 87
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ES_CONTINUOUS 0x80000000u
#define ES_SYSTEM_REQUIRED 0x00000001u
#define MAX_REGISTRATIONS 64

typedef uint32_t (*device_notify_callback)(void *context, uint32_t type, void *setting);

typedef struct {
    device_notify_callback callback;
    void *context;
} subscribe_parameters;

static subscribe_parameters registrations[MAX_REGISTRATIONS];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static __thread uint32_t execution_state = ES_CONTINUOUS;
static int system_required_threads;
static pthread_key_t thread_exit_key;
static pthread_once_t thread_exit_once = PTHREAD_ONCE_INIT;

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

static void set_state(uint32_t flags)
{
    pthread_mutex_lock(&lock);
    system_required_threads += ((flags & ES_SYSTEM_REQUIRED) != 0) - ((execution_state & ES_SYSTEM_REQUIRED) != 0);
    execution_state = flags;
    pthread_mutex_unlock(&lock);
}

static void thread_exit(void *unused)
{
    (void)unused;
    set_state(ES_CONTINUOUS);
}

static void make_thread_exit_key(void)
{
    pthread_key_create(&thread_exit_key, thread_exit);
}

/* Returns the calling thread's previous state; a state without ES_CONTINUOUS lasts only for the call, so is not kept. */
uint32_t SetThreadExecutionState(uint32_t flags)
{
    pthread_once(&thread_exit_once, make_thread_exit_key);
    pthread_setspecific(thread_exit_key, &execution_state);
    uint32_t previous = execution_state;
    if (flags & ES_CONTINUOUS)
        set_state(flags);
    return previous;
}

int PowerSystemRequiredThreads(void)
{
    pthread_mutex_lock(&lock);
    int threads = system_required_threads;
    pthread_mutex_unlock(&lock);
    return threads;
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

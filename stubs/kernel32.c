/*
 * Stand-in for the GPIO driver, for running on Linux: not the driver. Built into
 * stubs/libkernel32.so, it gives CommFunction the three kernel32 calls it imports
 * and answers the GPIO requests of GPIOCTL.cs on 8 pins kept in this process.
 * It opens only the device named by GPIO_DEVICE (\\.\AdvGPIODev when unset).
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#define INVALID_HANDLE_VALUE ((intptr_t)-1)
#define PIN_COUNT 8
#define CTL_CODE(function) ((0x22u << 16) | ((function) << 2))

struct pin_data {            /* GPIO_DIR_DATA and GPIO_STATUS_DATA */
    uint32_t pin_number;
    uint8_t value;
};

static intptr_t open_handle;  /* 0 while no device is open */
static intptr_t next_handle = 0x100;
static uint32_t directions = (1u << PIN_COUNT) - 1;   /* 1 = input */
static uint32_t levels;

intptr_t CreateFile(const char *name, uint32_t access, uint32_t share, void *security,
                    uint32_t disposition, uint32_t flags, void *template_file)
{
    const char *device = getenv("GPIO_DEVICE");
    if (strcmp(name, device ? device : "\\\\.\\AdvGPIODev") != 0)
        return INVALID_HANDLE_VALUE;
    open_handle = next_handle++;
    return open_handle;
}

int CloseHandle(intptr_t handle)
{
    if (handle == 0 || handle != open_handle)
        return 0;
    open_handle = 0;
    return 1;
}

/* Reads the pin of a GPIO_DIR_DATA/GPIO_STATUS_DATA request; NULL when it is short or past the last pin. */
static struct pin_data *pin_request(void *in, uint32_t in_size)
{
    struct pin_data *data = in;
    if (in == NULL || in_size < sizeof *data || data->pin_number >= PIN_COUNT)
        return NULL;
    return data;
}

static int get_pin(uint32_t bits, void *in, uint32_t in_size, void *out, uint32_t out_size, uint32_t *returned)
{
    struct pin_data *data = pin_request(in, in_size);
    if (data == NULL || out == NULL || out_size < sizeof *data)
        return 0;
    uint32_t pin = data->pin_number;
    ((struct pin_data *)out)->pin_number = pin;
    ((struct pin_data *)out)->value = (bits >> pin) & 1;
    *returned = sizeof *data;
    return 1;
}

static int set_pin(uint32_t *bits, void *in, uint32_t in_size, uint32_t *returned)
{
    struct pin_data *data = pin_request(in, in_size);
    if (data == NULL)
        return 0;
    if (data->value)
        *bits |= 1u << data->pin_number;
    else
        *bits &= ~(1u << data->pin_number);
    *returned = 0;
    return 1;
}

static int get_word(uint32_t word, void *out, uint32_t out_size, uint32_t *returned)
{
    if (out == NULL || out_size < sizeof word)
        return 0;
    memcpy(out, &word, sizeof word);
    *returned = sizeof word;
    return 1;
}

static int set_mask(uint32_t *bits, void *in, uint32_t in_size, uint32_t *returned)
{
    if (in == NULL || in_size < sizeof *bits)
        return 0;
    memcpy(bits, in, sizeof *bits);
    *bits &= (1u << PIN_COUNT) - 1;
    *returned = 0;
    return 1;
}

int DeviceIoControl(intptr_t handle, uint32_t code, void *in, uint32_t in_size,
                    void *out, uint32_t out_size, uint32_t *returned, void *overlapped)
{
    if (handle == 0 || handle != open_handle)
        return 0;
    switch (code) {
    case CTL_CODE(0x900): return get_word(PIN_COUNT, out, out_size, returned);
    case CTL_CODE(0x901): return get_pin(directions, in, in_size, out, out_size, returned);
    case CTL_CODE(0x902): return set_pin(&directions, in, in_size, returned);
    case CTL_CODE(0x903): return get_pin(levels, in, in_size, out, out_size, returned);
    case CTL_CODE(0x904): return set_pin(&levels, in, in_size, returned);
    case CTL_CODE(0x906): return get_word(directions, out, out_size, returned);
    case CTL_CODE(0x907): return set_mask(&directions, in, in_size, returned);
    case CTL_CODE(0x908): return get_word(levels, out, out_size, returned);
    case CTL_CODE(0x909): return set_mask(&levels, in, in_size, returned);
    default: return 0;
    }
}

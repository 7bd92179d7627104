/*
 * SRDLL.c: a small working replacement for SRDLL.dll, the native super-resolution engine that
 * Form1 calls through DllImport. It is not the original engine. Built into libSRDLL.so beside
 * SR_interface.exe, where Mono finds it for DllImport("SRDLL.dll").
 *
 * StartTimerThread registers the pictures (a sub-pixel shift of each against the first), writes
 * the first picture enlarged Factor times as SRbefore.jpg, then runs a MAP reconstruction on the
 * enlarged grid (each input = estimate blurred by a Gaussian, shifted and decimated) by steepest
 * descent or conjugate gradient and writes SRafter.jpg. Grey levels only.
 */
#include <math.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "stb_image.h"
#include "stb_image_write.h"

typedef int (*GuiCallback)(int mode, int val);

typedef struct {
	GuiCallback cb;
	int n, w, h, f, radius, iterations, useCG;
	double lambda, *kernel, *dx, *dy;
	float **in;
	char before[4096], after[4096];
} Job;

/* Mean squared difference of b(x,y) and a(x+sx,y+sy) over the part where both exist. */
static double misfit(const float *a, const float *b, int w, int h, int sx, int sy)
{
	double sum = 0;
	int count = 0;
	for (int y = 0; y < h; y++)
		for (int x = 0; x < w; x++)
			if (x + sx >= 0 && x + sx < w && y + sy >= 0 && y + sy < h) {
				double d = b[y * w + x] - a[(y + sy) * w + x + sx];
				sum += d * d;
				count++;
			}
	return count ? sum / count : 1e30;
}

/* Whole-pixel search within +-4, then a parabola through the neighbours for the fraction. */
static void registerShift(const float *a, const float *b, int w, int h, double *dx, double *dy)
{
	enum { R = 4, S = 2 * R + 1 };
	double e[S][S];
	int bx = 0, by = 0;
	for (int sy = -R; sy <= R; sy++)
		for (int sx = -R; sx <= R; sx++) {
			e[sy + R][sx + R] = misfit(a, b, w, h, sx, sy);
			if (e[sy + R][sx + R] < e[by + R][bx + R]) { bx = sx; by = sy; }
		}
	*dx = bx;
	*dy = by;
	if (bx > -R && bx < R) {
		double l = e[by + R][bx + R - 1], c = e[by + R][bx + R], r = e[by + R][bx + R + 1];
		if (l - 2 * c + r > 0) *dx += (l - r) / (2 * (l - 2 * c + r));
	}
	if (by > -R && by < R) {
		double u = e[by + R - 1][bx + R], c = e[by + R][bx + R], d = e[by + R + 1][bx + R];
		if (u - 2 * c + d > 0) *dy += (u - d) / (2 * (u - 2 * c + d));
	}
}

static int clampIndex(int i, int n) { return i < 0 ? 0 : i >= n ? n - 1 : i; }

/* Bilinear weights of point (u,v) on a W x H grid: four indices and their weights. */
static void bilinear(double u, double v, int W, int H, int idx[4], double wt[4])
{
	u = u < 0 ? 0 : u > W - 1 ? W - 1 : u;
	v = v < 0 ? 0 : v > H - 1 ? H - 1 : v;
	int x0 = (int)u, y0 = (int)v, x1 = clampIndex(x0 + 1, W), y1 = clampIndex(y0 + 1, H);
	double fx = u - x0, fy = v - y0;
	idx[0] = y0 * W + x0; wt[0] = (1 - fx) * (1 - fy);
	idx[1] = y0 * W + x1; wt[1] = fx * (1 - fy);
	idx[2] = y1 * W + x0; wt[2] = (1 - fx) * fy;
	idx[3] = y1 * W + x1; wt[3] = fx * fy;
}

/* Gaussian blur with clamped borders (adjoint = 0), or its exact adjoint (adjoint = 1). */
static void blur(const Job *j, const float *src, float *dst, int adjoint)
{
	int W = j->w * j->f, H = j->h * j->f, r = j->radius;
	memset(dst, 0, sizeof(float) * W * H);
	for (int y = 0; y < H; y++)
		for (int x = 0; x < W; x++)
			for (int ky = -r; ky <= r; ky++)
				for (int kx = -r; kx <= r; kx++) {
					int near = clampIndex(y + ky, H) * W + clampIndex(x + kx, W);
					double g = j->kernel[(ky + r) * (2 * r + 1) + kx + r];
					if (adjoint) dst[near] += g * src[y * W + x];
					else dst[y * W + x] += g * src[near];
				}
}

/*
 * out = f*f/n * sum over pictures k of A_k'(A_k z - y_k), where A_k blurs, shifts by the
 * registration and decimates; with data = 0 the y_k are left out (the normal operator alone).
 * With step set, each picture reports one reconstruction step.
 */
static void normalEquation(const Job *j, const float *z, float *out, int data, int *step)
{
	int W = j->w * j->f, H = j->h * j->f, idx[4];
	double wt[4];
	float *blurred = malloc(sizeof(float) * W * H), *back = calloc(W * H, sizeof(float));
	blur(j, z, blurred, 0);
	for (int k = 0; k < j->n; k++) {
		for (int y = 0; y < j->h; y++)
			for (int x = 0; x < j->w; x++) {
				bilinear(j->f * (x + j->dx[k] + 0.5) - 0.5, j->f * (y + j->dy[k] + 0.5) - 0.5, W, H, idx, wt);
				double r = -(data ? j->in[k][y * j->w + x] : 0);
				for (int i = 0; i < 4; i++) r += wt[i] * blurred[idx[i]];
				for (int i = 0; i < 4; i++) back[idx[i]] += wt[i] * r * j->f * j->f / j->n;
			}
		if (step) j->cb(2, ++*step);
	}
	blur(j, back, out, 1);
	free(blurred);
	free(back);
}

static double dot(const float *a, const float *b, int n)
{
	double s = 0;
	for (int i = 0; i < n; i++) s += (double)a[i] * b[i];
	return s;
}

static void writeGrey(const char *path, const float *z, int W, int H)
{
	unsigned char *bytes = malloc(W * H);
	for (int i = 0; i < W * H; i++) bytes[i] = z[i] < 0 ? 0 : z[i] > 255 ? 255 : (unsigned char)(z[i] + 0.5);
	stbi_write_jpg(path, W, H, 1, bytes, 95);
	free(bytes);
}

static void *run(void *arg)
{
	Job *j = arg;
	int W = j->w * j->f, H = j->h * j->f, N = W * H, step = 0, idx[4];
	double wt[4];
	for (int k = 0; k < j->n; k++) {
		registerShift(j->in[0], j->in[k], j->w, j->h, &j->dx[k], &j->dy[k]);
		j->cb(1, k + 1);
	}
	j->cb(1, 222);

	float *z = malloc(sizeof(float) * N), *g = malloc(sizeof(float) * N);
	float *p = malloc(sizeof(float) * N), *q = malloc(sizeof(float) * N);
	for (int y = 0; y < H; y++)
		for (int x = 0; x < W; x++) {
			bilinear((x + 0.5) / j->f - 0.5, (y + 0.5) / j->f - 0.5, j->w, j->h, idx, wt);
			z[y * W + x] = 0;
			for (int i = 0; i < 4; i++) z[y * W + x] += wt[i] * j->in[0][idx[i]];
		}
	writeGrey(j->before, z, W, H);

	if (j->useCG) {
		/* Linear conjugate gradient on the normal equations; residual g = -gradient. */
		normalEquation(j, z, g, 1, NULL);
		for (int i = 0; i < N; i++) p[i] = g[i] = -g[i];
		double rr = dot(g, g, N);
		for (int it = 0; it < j->iterations; it++) {
			normalEquation(j, p, q, 0, NULL);
			double pq = dot(p, q, N), alpha = pq > 0 ? rr / pq : 0;
			for (int i = 0; i < N; i++) { z[i] += alpha * p[i]; g[i] -= alpha * q[i]; }
			double rrNew = dot(g, g, N);
			for (int i = 0; i < N; i++) p[i] = g[i] + (rr > 0 ? rrNew / rr : 0) * p[i];
			rr = rrNew;
			while (step < (it + 1) * j->n / j->iterations) j->cb(2, ++step);
		}
	} else
		for (int it = 0; it < j->iterations; it++) {
			normalEquation(j, z, g, 1, &step);
			for (int i = 0; i < N; i++) z[i] -= j->lambda * g[i];
		}
	writeGrey(j->after, z, W, H);
	j->cb(2, 333);

	for (int k = 0; k < j->n; k++) stbi_image_free(j->in[k]);
	free(j->in); free(j->dx); free(j->dy); free(j->kernel);
	free(z); free(g); free(p); free(q); free(j);
	return NULL;
}

/* imageNames holds imageCount paths of nameLength characters each (shorter ones padded with
 * '\0'), back to back, without separators or terminator. */
int StartTimerThread(GuiCallback cb, int imageCount, int nameLength, const char *imageNames,
                     double Factor, int sigmaW, double sigma, double lambda, int maxIterN, int useCG)
{
	if (imageCount < 1 || nameLength < 1 || nameLength >= 4096) return 1;
	Job *j = calloc(1, sizeof(Job));
	j->cb = cb; j->n = imageCount; j->f = Factor < 1 ? 1 : (int)(Factor + 0.5);
	j->radius = sigmaW; j->lambda = lambda; j->iterations = maxIterN; j->useCG = useCG;
	j->in = calloc(imageCount, sizeof(float *));
	j->dx = calloc(imageCount, sizeof(double));
	j->dy = calloc(imageCount, sizeof(double));
	char path[4096];
	int ok = 1;
	for (int k = 0; k < imageCount && ok; k++) {
		int w, h, comp;
		memcpy(path, imageNames + (size_t)k * nameLength, nameLength);
		path[nameLength] = 0;
		unsigned char *pixels = stbi_load(path, &w, &h, &comp, 1);
		if (!pixels || (k > 0 && (w != j->w || h != j->h))) { stbi_image_free(pixels); ok = 0; break; }
		j->w = w; j->h = h;
		j->in[k] = malloc(sizeof(float) * w * h);
		for (int i = 0; i < w * h; i++) j->in[k][i] = pixels[i];
		stbi_image_free(pixels);
	}
	if (!ok) {
		for (int k = 0; k < imageCount; k++) free(j->in[k]);
		free(j->in); free(j->dx); free(j->dy); free(j);
		return 1;
	}

	/* The results go to the first picture's folder, joined with a backslash as Form1 joins it. */
	memcpy(path, imageNames, nameLength);
	path[nameLength] = 0;
	char *slash = strrchr(path, '/'), *backslash = strrchr(path, '\\');
	if (backslash > slash) slash = backslash;
	if (slash) *slash = 0; else strcpy(path, ".");
	snprintf(j->before, sizeof j->before, "%s\\SRbefore.jpg", path);
	snprintf(j->after, sizeof j->after, "%s\\SRafter.jpg", path);

	int r = sigmaW, size = 2 * r + 1;
	double total = 0;
	j->kernel = malloc(sizeof(double) * size * size);
	for (int i = 0; i < size * size; i++) {
		double d2 = (i / size - r) * (i / size - r) + (i % size - r) * (i % size - r);
		j->kernel[i] = sigma > 0 ? exp(-d2 / (2 * sigma * sigma)) : d2 == 0;
		total += j->kernel[i];
	}
	for (int i = 0; i < size * size; i++) j->kernel[i] /= total;

	pthread_t thread;
	if (pthread_create(&thread, NULL, run, j) != 0) return 1;
	pthread_detach(thread);
	return 0;
}

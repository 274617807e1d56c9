// Service worker for push notifications: shows each push the API sends and opens its url on click.
self.addEventListener('install', () => self.skipWaiting());
self.addEventListener('activate', event => event.waitUntil(self.clients.claim()));

self.addEventListener('push', event => {
    let payload = {};
    try {
        payload = event.data ? event.data.json() : {};
    } catch {
        payload = { message: event.data.text() };
    }
    event.waitUntil(self.registration.showNotification(payload.title || 'Kick Tournament Network', {
        body: payload.message || payload.body || '',
        data: { url: payload.url || '/' }
    }));
});

self.addEventListener('notificationclick', event => {
    event.notification.close();
    event.waitUntil(self.clients.openWindow(event.notification.data.url));
});

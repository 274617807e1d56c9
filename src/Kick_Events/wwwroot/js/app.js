// Browser functions the Blazor pages call through IJSRuntime.

window.isStandalone = () =>
    window.matchMedia('(display-mode: standalone)').matches || window.navigator.standalone === true;

// The browser offers installation once, through this event; it is kept until the user asks.
let deferredInstallPrompt = null;
window.addEventListener('beforeinstallprompt', e => {
    e.preventDefault();
    deferredInstallPrompt = e;
});
window.addEventListener('appinstalled', () => {
    deferredInstallPrompt = null;
    localStorage.setItem('pwaInstalled', 'true');
});

window.isInstalled = () => window.isStandalone() || localStorage.getItem('pwaInstalled') === 'true';

window.BlazorPWA = {
    installPWA: async () => {
        if (!deferredInstallPrompt) return false;
        deferredInstallPrompt.prompt();
        const choice = await deferredInstallPrompt.userChoice;
        deferredInstallPrompt = null;
        return choice.outcome === 'accepted';
    }
};

window.getBrowserTimeZone = () => Intl.DateTimeFormat().resolvedOptions().timeZone;

window.blazorPushNotifications = {
    isNotificationsEnabled: () => 'Notification' in window && Notification.permission === 'granted',

    // Asks permission, subscribes this browser through the service worker and returns the parts
    // the API stores: the endpoint url and the two keys, base64 encoded.
    requestSubscription: async () => {
        if (!('serviceWorker' in navigator) || !('PushManager' in window)) return null;
        const registration = await navigator.serviceWorker.register('service-worker.js');
        await navigator.serviceWorker.ready;
        let subscription = await registration.pushManager.getSubscription();
        if (!subscription) {
            const settings = await (await fetch('appsettings.json')).json();
            subscription = await registration.pushManager.subscribe({
                userVisibleOnly: true,
                applicationServerKey: settings.VapidPublicKey
            }).catch(() => null);
            // A browser that refuses or cannot subscribe gives no subscription.
            if (!subscription) return null;
        }
        const key = name => {
            const buffer = subscription.getKey(name);
            return buffer ? btoa(String.fromCharCode.apply(null, new Uint8Array(buffer))) : null;
        };
        return { url: subscription.endpoint, p256dh: key('p256dh'), auth: key('auth') };
    }
};

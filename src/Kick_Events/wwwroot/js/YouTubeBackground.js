// Background video of the landing hero: sizes iframe#youtube-player to cover the window and
// plays a YouTube video in it, muted and looped.

export function adjustVideoSize() {
    const player = document.getElementById('youtube-player');
    if (!player) return;
    const ratio = 16 / 9;
    const width = window.innerWidth;
    const height = window.innerHeight;
    if (width / height > ratio) {
        player.style.width = width + 'px';
        player.style.height = Math.ceil(width / ratio) + 'px';
    } else {
        player.style.width = Math.ceil(height * ratio) + 'px';
        player.style.height = height + 'px';
    }
}

window.addEventListener('resize', adjustVideoSize);

export function setYouTubeVideo(videoId) {
    const player = document.getElementById('youtube-player');
    if (!player) return;
    const id = encodeURIComponent(videoId);
    player.src = `https://www.youtube.com/embed/${id}?autoplay=1&mute=1&controls=0&loop=1&playlist=${id}&playsinline=1`;
}

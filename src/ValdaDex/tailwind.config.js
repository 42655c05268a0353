// Builds wwwroot/css/app.css from the markup (see README): Tailwind's classes, and the row/col-* grid the pages use
const cols = prefix => Object.fromEntries(Array.from({ length: 12 }, (_, i) =>
    [`.col${prefix}-${i + 1}`, { flex: '0 0 auto', width: `${((i + 1) / 12 * 100).toFixed(4)}%` }]));

module.exports = {
    content: ['./**/*.{razor,cs,html}', '../ZenleRen.Components/**/*.{razor,cs}'],
    plugins: [function ({ addComponents, theme }) {
        addComponents({
            '.row': { display: 'flex', flexWrap: 'wrap', marginLeft: '-0.5rem', marginRight: '-0.5rem' },
            '.row > *': { maxWidth: '100%', paddingLeft: '0.5rem', paddingRight: '0.5rem' },
            '.col': { flex: '1 0 0%' },
            ...cols('')
        });
        for (const [name, width] of Object.entries(theme('screens'))) {
            addComponents({ [`@media (min-width: ${width})`]: cols(`-${name}`) });
        }
    }]
};

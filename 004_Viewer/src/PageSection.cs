extern alias v5;
// 005's PageLayout, the placement of one page, under a name that does not clash with 004's own PageLayout.
global using PageSection = v5::PageLayout;
